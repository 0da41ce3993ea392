// Deferred renderer, wireframe: white lines.
param float4x4 p_mtx_WorldViewProjection

--- vertex
attribute vec4 POSITION0;

void main()
{
    gl_Position = POSITION0 * p_mtx_WorldViewProjection;
    POSFIXUP;
}

--- pixel
void main()
{
    gl_FragColor = vec4(1.0);
}
