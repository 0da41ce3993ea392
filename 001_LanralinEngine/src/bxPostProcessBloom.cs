using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Lanralin.Engine
{
    /// <summary>
    /// One bloom look: what is brighter than the threshold is blurred and laid over the image.
    /// </summary>
    public class bxPostProcessBloomSettings
    {
        public readonly string Name;
        /// <summary>
        /// Brightness from 0 to 1 below which nothing blooms.
        /// </summary>
        public readonly float BloomThreshold;
        /// <summary>
        /// Spread of the blur, in texels of the half-size bloom targets.
        /// </summary>
        public readonly float BlurAmount;
        public readonly float BloomIntensity;
        public readonly float BaseIntensity;
        public readonly float BloomSaturation;
        public readonly float BaseSaturation;

        public bxPostProcessBloomSettings(string name, float bloomThreshold, float blurAmount, float bloomIntensity, float baseIntensity, float bloomSaturation, float baseSaturation)
        {
            Name = name;
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }

        public static bxPostProcessBloomSettings[] PresetSettings =
        {
            //                              Name          Thresh  Blur  Bloom  Base  BloomSat BaseSat
            new bxPostProcessBloomSettings("Default",     0.25f,  4,    1.25f, 1,    1,       1),
            new bxPostProcessBloomSettings("Soft",        0,      3,    1,     1,    1,       1),
            new bxPostProcessBloomSettings("Desaturated", 0.5f,   8,    2,     1,    0,       1),
            new bxPostProcessBloomSettings("Saturated",   0.25f,  4,    2,     1,    2,       0),
            new bxPostProcessBloomSettings("Blurry",      0,      2,    1,     0.1f, 1,       1),
            new bxPostProcessBloomSettings("Subtle",      0.5f,   2,    1,     1,    1,       1),
            new bxPostProcessBloomSettings("Glow",        0.35f,  3,    1.5f,  1,    1.5f,    1),
        };
    }

    /// <summary>
    /// Bloom: extracts the bright parts of the current post-process target into a half-size
    /// target, blurs them across and down, and combines them with the original into the other
    /// post-process target.
    /// </summary>
    public class bxPostProcessBloom : bxPostProcess
    {
        public bxPostProcessBloomSettings Settings = bxPostProcessBloomSettings.PresetSettings[0];

        private Effect fxExtract, fxBlur, fxCombine;
        private RenderTarget2D rtBloom1, rtBloom2;
        private bxFullScreenQuad fsQuad;

        public bxPostProcessBloom()
        {
            fxExtract = bxGame.content.Load<Effect>("fx\\postprocess\\bloom_extract");
            fxBlur = bxGame.content.Load<Effect>("fx\\postprocess\\bloom_blur");
            fxCombine = bxGame.content.Load<Effect>("fx\\postprocess\\bloom_combine");

            // Built while the renderer is still being constructed, so the sizes come from the device.
            int width = bxGame.device.PresentationParameters.BackBufferWidth / 2;
            int height = bxGame.device.PresentationParameters.BackBufferHeight / 2;
            rtBloom1 = new RenderTarget2D(bxGame.device, width, height, false, SurfaceFormat.Color, DepthFormat.None);
            rtBloom2 = new RenderTarget2D(bxGame.device, width, height, false, SurfaceFormat.Color, DepthFormat.None);
            fsQuad = new bxFullScreenQuad();
        }

        public override void Process()
        {
            bxRenderManager renderer = bxGame.renderManager;
            RenderTarget2D rtSource = renderer.rtPostProcess[renderer.iPPindex];

            bxGame.device.BlendState = BlendState.Opaque;
            bxGame.device.DepthStencilState = DepthStencilState.None;
            bxGame.device.RasterizerState = RasterizerState.CullNone;

            // Bright parts
            fxExtract.Parameters["p_tx_Scene"].SetValue(rtSource);
            fxExtract.Parameters["p_f_Threshold"].SetValue(Settings.BloomThreshold);
            Draw(fxExtract, rtBloom1);

            // Blur across, then down
            fxBlur.Parameters["p_f_BlurAmount"].SetValue(Settings.BlurAmount);
            fxBlur.Parameters["p_tx_Scene"].SetValue(rtBloom1);
            fxBlur.Parameters["p_v2_Offset"].SetValue(new Vector2(1f / rtBloom1.Width, 0));
            Draw(fxBlur, rtBloom2);
            fxBlur.Parameters["p_tx_Scene"].SetValue(rtBloom2);
            fxBlur.Parameters["p_v2_Offset"].SetValue(new Vector2(0, 1f / rtBloom1.Height));
            Draw(fxBlur, rtBloom1);

            // Combine into the other target
            renderer.UpdatePPindex();
            fxCombine.Parameters["p_tx_Scene"].SetValue(rtSource);
            fxCombine.Parameters["p_tx_Bloom"].SetValue(rtBloom1);
            fxCombine.Parameters["p_f_BloomIntensity"].SetValue(Settings.BloomIntensity);
            fxCombine.Parameters["p_f_BaseIntensity"].SetValue(Settings.BaseIntensity);
            fxCombine.Parameters["p_f_BloomSaturation"].SetValue(Settings.BloomSaturation);
            fxCombine.Parameters["p_f_BaseSaturation"].SetValue(Settings.BaseSaturation);
            Draw(fxCombine, renderer.rtPostProcess[renderer.iPPindex]);

            bxGame.device.SetRenderTarget(null);
        }

        private void Draw(Effect effect, RenderTarget2D target)
        {
            bxGame.device.SetRenderTarget(target);
            bxGame.device.SamplerStates[0] = SamplerState.LinearClamp;
            bxGame.device.SamplerStates[1] = SamplerState.LinearClamp;
            effect.Techniques[0].Passes[0].Apply();
            fsQuad.Draw();
        }
    }
}
