// Bloom, blur passes: a gaussian of BlurAmount texels along the offset (one texel across or down).
param texture2d p_tx_Scene
param float2 p_v2_Offset
param float p_f_BlurAmount

--- vertex ../quad.glsl

--- pixel
varying vec2 uv;

void main()
{
    vec4 sum = vec4(0.0);
    float total = 0.0;
    for (int i = -7; i <= 7; i++)
    {
        float weight = exp(-float(i * i) / (2.0 * p_f_BlurAmount * p_f_BlurAmount));
        sum += texture2D(p_tx_Scene, uv + p_v2_Offset * float(i)) * weight;
        total += weight;
    }
    gl_FragColor = sum / total;
}
