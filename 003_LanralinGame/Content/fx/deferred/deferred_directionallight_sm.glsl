// Deferred renderer, directional light, over the whole view: each pixel lit by the angle between
// its normal and the light. Alpha 0, so the renderer's premultiplied blend adds it to the shading.
// Shadows are not drawn.
param float p_f_ShadowMapSize
param float2 p_v2_HalfPixel
param float2 p_v2_HalfPixelShadow
param bool p_b_EnableShadows
param texture2d p_tx_Diffuse
param texture2d p_tx_Normal
param texture2d p_tx_Depth
param texture2d p_tx_ShadowSM
param float3 p_v3_CameraPosition
param float4x4 p_mtx_InverseCameraView
param float4x4 p_mtx_WorldCameraViewProjection
param float4x4 p_mtx_WorldCameraView
param float4x4 p_mtx_LightViewProjection
param float4x4 p_mtx_LightView
param float3 p_f3_LightColor
param float3 p_v3_LightDirection

--- vertex
attribute vec4 POSITION0;
varying vec4 clip;

void main()
{
    gl_Position = POSITION0 * p_mtx_WorldCameraViewProjection;
    clip = gl_Position;
    POSFIXUP;
}

--- pixel
varying vec4 clip;

void main()
{
    vec2 uv = vec2(clip.x, -clip.y) / clip.w * 0.5 + 0.5;
    vec3 normal = texture2D(p_tx_Normal, uv).xyz * 2.0 - 1.0;
    gl_FragColor = vec4(p_f3_LightColor * max(dot(normal, -p_v3_LightDirection), 0.0), 0.0);
}
