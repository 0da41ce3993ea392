// Bloom, first pass: what is brighter than the threshold, rescaled to 0..1.
param texture2d p_tx_Scene
param float p_f_Threshold

--- vertex ../quad.glsl

--- pixel
varying vec2 uv;

void main()
{
    vec4 colour = texture2D(p_tx_Scene, uv);
    gl_FragColor = clamp((colour - p_f_Threshold) / (1.0 - p_f_Threshold), 0.0, 1.0);
}
