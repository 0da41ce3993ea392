// Deferred renderer, buffer preview: a texture's red channel as grey.
param float p_f_FarClip
param texture2d p_tx_Depth

--- vertex ../quad.glsl

--- pixel
varying vec2 uv;

void main()
{
    gl_FragColor = vec4(vec3(texture2D(p_tx_Depth, uv).r), 1.0);
}
