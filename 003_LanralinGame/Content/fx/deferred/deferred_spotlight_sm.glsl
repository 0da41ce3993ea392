// Deferred renderer, spot light, drawn over its volume: each pixel's position is rebuilt from the
// G-buffer depth along the ray through the volume; it is lit inside the cone (the cosine of its
// half angle), fading toward the edge by the cone decay, out to the light's range (its intensity).
// Only the volume's far side shades, so each pixel adds the light once. Shadows are not drawn.
param float p_f_ShadowMapSize
param float2 p_v2_HalfPixel
param float2 p_v2_HalfPixelShadow
param bool p_b_EnableShadows
param texture2d p_tx_Diffuse
param texture2d p_tx_Normal
param texture2d p_tx_Depth
param texture2d p_tx_ShadowSM
param float3 p_v3_CameraPosition
param float4x4 p_mtx_InverseCameraViewProjection
param float p_f_FarClip
param float4x4 p_mtx_WorldCameraViewProjection
param float4x4 p_mtx_WorldCameraView
param float4x4 p_mtx_World
param float4x4 p_mtx_LightViewProjection
param float4x4 p_mtx_LightView
param float3 p_f3_LightColor
param float3 p_v3_LightPosition
param float3 p_v3_LightDirection
param float p_f_LightIntensity
param float p_f_LightConeAngle
param float p_f_LightConeDecay

--- vertex
attribute vec4 POSITION0;
varying vec4 clip;
varying vec3 toVolume;
varying float volumeDepth;

void main()
{
    gl_Position = POSITION0 * p_mtx_WorldCameraViewProjection;
    clip = gl_Position;
    toVolume = (POSITION0 * p_mtx_World).xyz - p_v3_CameraPosition;
    volumeDepth = -(POSITION0 * p_mtx_WorldCameraView).z;
    POSFIXUP;
}

--- pixel
varying vec4 clip;
varying vec3 toVolume;
varying float volumeDepth;

void main()
{
    if (dot(toVolume, p_v3_CameraPosition + toVolume - p_v3_LightPosition) < 0.0)
        discard;
    vec2 uv = vec2(clip.x, -clip.y) / clip.w * 0.5 + 0.5;
    float depth = dot(texture2D(p_tx_Depth, uv).rgb, vec3(1.0, 1.0 / 255.0, 1.0 / 65025.0)) * p_f_FarClip;
    vec3 position = p_v3_CameraPosition + toVolume * (depth / volumeDepth);
    vec3 normal = texture2D(p_tx_Normal, uv).xyz * 2.0 - 1.0;
    vec3 toLight = p_v3_LightPosition - position;
    float lightDistance = length(toLight);
    vec3 light = toLight / lightDistance;
    float cone = clamp((dot(-light, p_v3_LightDirection) - p_f_LightConeAngle) / (1.0 - p_f_LightConeAngle), 0.0, 1.0);
    float reach = clamp(1.0 - lightDistance / p_f_LightIntensity, 0.0, 1.0);
    float amount = max(dot(normal, light), 0.0) * pow(cone, p_f_LightConeDecay) * reach;
    gl_FragColor = vec4(p_f3_LightColor * amount, 0.0);
}
