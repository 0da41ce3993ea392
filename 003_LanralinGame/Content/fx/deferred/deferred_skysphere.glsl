// Deferred renderer, sky: the cube map seen from the camera, at the far plane, so it shows where
// no geometry is; no normal, so no light falls on it, and the farthest depth.
param float4x4 p_mtx_View
param float4x4 p_mtx_Projection
param texturecube p_tx_SkyBox

--- vertex
attribute vec4 POSITION0;
varying vec3 direction;

void main()
{
    direction = POSITION0.xyz;
    vec4 view = vec4((vec4(POSITION0.xyz, 0.0) * p_mtx_View).xyz, 1.0);
    gl_Position = view * p_mtx_Projection;
    POSFIXUP;
    gl_Position.z = gl_Position.w * 0.9999;
}

--- pixel
varying vec3 direction;

void main()
{
    gl_FragData[0] = textureCube(p_tx_SkyBox, direction);
    gl_FragData[1] = vec4(0.5, 0.5, 0.5, 1.0);
    gl_FragData[2] = vec4(1.0);
}
