// Deferred renderer, geometry pass: colour (texture times tint), normal and depth (view depth
// over the far clip, packed into three 8-bit channels) into the three G-buffer targets.
param float4x4 p_mtx_World
param float4x4 p_mtx_WorldView
param float4x4 p_mtx_WorldViewProjection
param float p_f_FarClip
param texture2d p_tx_Diffuse
param texture2d p_tx_Normal
param texture2d p_tx_Material
param texturecube p_tx_Cubemap
param float3 p_f3_Tint
param float3 p_v3_CameraPosition

--- vertex
attribute vec4 POSITION0;
attribute vec3 NORMAL0;
attribute vec2 TEXCOORD0;
varying vec2 uv;
varying vec3 normal;
varying float depth;

void main()
{
    gl_Position = POSITION0 * p_mtx_WorldViewProjection;
    normal = (vec4(NORMAL0, 0.0) * p_mtx_World).xyz;
    depth = -(POSITION0 * p_mtx_WorldView).z / p_f_FarClip;
    uv = TEXCOORD0;
    POSFIXUP;
}

--- pixel
varying vec2 uv;
varying vec3 normal;
varying float depth;

void main()
{
    vec3 encoded = fract(depth * vec3(1.0, 255.0, 65025.0));
    gl_FragData[0] = vec4(texture2D(p_tx_Diffuse, uv).rgb * p_f3_Tint, 1.0);
    gl_FragData[1] = vec4(normalize(normal) * 0.5 + 0.5, 1.0);
    gl_FragData[2] = vec4(encoded - encoded.yzz * vec3(1.0 / 255.0, 1.0 / 255.0, 0.0), 1.0);
}
