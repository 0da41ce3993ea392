// Forward renderer, position-texture geometry (walls, ground, trails): the texture times the tint.
param float4x4 p_mtx_WorldViewProjection
param float3 p_f3_Tint
param texture2d p_tx_Diffuse
param texture2d p_tx_Material

--- vertex
attribute vec4 POSITION0;
attribute vec2 TEXCOORD0;
varying vec2 uv;

void main()
{
    gl_Position = POSITION0 * p_mtx_WorldViewProjection;
    uv = TEXCOORD0;
    POSFIXUP;
}

--- pixel
varying vec2 uv;

void main()
{
    gl_FragColor = vec4(texture2D(p_tx_Diffuse, uv).rgb * p_f3_Tint, 1.0);
}
