// Bloom, last pass: the blurred bright parts laid over the scene, each at its own intensity and
// saturation; the scene darkens where the bloom is strong so it does not burn out.
param texture2d p_tx_Scene
param texture2d p_tx_Bloom
param float p_f_BloomIntensity
param float p_f_BaseIntensity
param float p_f_BloomSaturation
param float p_f_BaseSaturation

--- vertex ../quad.glsl

--- pixel
varying vec2 uv;

vec3 adjustSaturation(vec3 colour, float saturation)
{
    float grey = dot(colour, vec3(0.3, 0.59, 0.11));
    return mix(vec3(grey), colour, saturation);
}

void main()
{
    vec3 bloom = adjustSaturation(texture2D(p_tx_Bloom, uv).rgb, p_f_BloomSaturation) * p_f_BloomIntensity;
    vec3 base = adjustSaturation(texture2D(p_tx_Scene, uv).rgb, p_f_BaseSaturation) * p_f_BaseIntensity;
    base *= 1.0 - clamp(bloom, 0.0, 1.0);
    gl_FragColor = vec4(base + bloom, 1.0);
}
