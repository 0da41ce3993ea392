// Vertex shader of the effects drawn over bxFullScreenQuad: its clip-space positions and texture
// coordinates pass straight through.
attribute vec4 POSITION0;
attribute vec2 TEXCOORD0;
varying vec2 uv;

void main()
{
    gl_Position = POSITION0;
    uv = TEXCOORD0;
    POSFIXUP;
}
