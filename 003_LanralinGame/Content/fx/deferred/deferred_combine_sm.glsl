// Deferred renderer, combine: the colour times the ambient light plus the shading.
param float2 p_v2_HalfPixel
param texture2d p_tx_Diffuse
param texture2d p_tx_Normal
param texture2d p_tx_Shading
param float p_f_AmbientLight

--- vertex ../quad.glsl

--- pixel
varying vec2 uv;

void main()
{
    vec3 shading = texture2D(p_tx_Shading, uv).rgb;
    gl_FragColor = vec4(texture2D(p_tx_Diffuse, uv).rgb * (p_f_AmbientLight + shading), 1.0);
}
