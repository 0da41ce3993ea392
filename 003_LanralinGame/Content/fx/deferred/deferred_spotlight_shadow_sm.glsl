// Deferred renderer, shadow map: each caster's distance from the light over its range.
param float p_f_LightIntensity
param float4x4 p_mtx_WorldLightView
param float4x4 p_mtx_WorldLightViewProjection
technique DeferredShadow

--- vertex
attribute vec4 POSITION0;
varying float lightDistance;

void main()
{
    gl_Position = POSITION0 * p_mtx_WorldLightViewProjection;
    lightDistance = length((POSITION0 * p_mtx_WorldLightView).xyz) / p_f_LightIntensity;
    POSFIXUP;
}

--- pixel
varying float lightDistance;

void main()
{
    gl_FragColor = vec4(lightDistance);
}
