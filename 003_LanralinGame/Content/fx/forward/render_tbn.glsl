// Forward renderer, models: the texture times the tint under one directional light, with a
// highlight and the cube map's reflection where the material map allows them.
param float4x4 p_mtx_World
param float4x4 p_mtx_WorldView
param float4x4 p_mtx_WorldViewProjection
param float4x4 p_mtx_InverseTransposeWorld
param texture2d p_tx_Diffuse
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
varying vec3 worldPosition;

void main()
{
    gl_Position = POSITION0 * p_mtx_WorldViewProjection;
    worldPosition = (POSITION0 * p_mtx_World).xyz;
    normal = (vec4(NORMAL0, 0.0) * p_mtx_InverseTransposeWorld).xyz;
    uv = TEXCOORD0;
    POSFIXUP;
}

--- pixel
varying vec2 uv;
varying vec3 normal;
varying vec3 worldPosition;

void main()
{
    vec3 n = normalize(normal);
    vec3 light = normalize(vec3(0.4, 1.0, 0.3));
    vec3 eye = normalize(p_v3_CameraPosition - worldPosition);
    vec4 material = texture2D(p_tx_Material, uv);
    float diffuse = max(dot(n, light), 0.0);
    float highlight = pow(max(dot(reflect(-light, n), eye), 0.0), 16.0) * material.r;
    vec3 reflection = textureCube(p_tx_Cubemap, reflect(-eye, n)).rgb * material.g;
    vec3 colour = texture2D(p_tx_Diffuse, uv).rgb * p_f3_Tint * (0.3 + 0.7 * diffuse);
    gl_FragColor = vec4(colour + vec3(highlight) + reflection, 1.0);
}
