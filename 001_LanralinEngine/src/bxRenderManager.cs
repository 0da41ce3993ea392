/*
 * Base class for the renderers. Initialize must run first, because it loads the fallback textures
 * and creates the full-screen quads, the viewports, four post-process targets and the bloom pass.
 * The targets form two ping-pong pairs, one full size and one half width. PostProcess runs bloom,
 * and DrawToScreen copies the target chosen by iPPindex to the back buffer, while subclasses
 * override Render, RenderScene, Start and End.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using System.IO;
namespace Lanralin.Engine{public enum bxRendererType{forward,deferred,reach}
public abstract class bxRenderManager{public bxRendererType type;
protected bxFullScreenQuad fsQuad;protected bxFullScreenQuad3D fsQuad3D;public Texture2D txSpecular,txNormal;protected Texture2D txPixel;
public bxPostProcess[] postProcessing;
public Viewport[] viewports;
public int screenWidth,screenHeight;
public RenderTarget2D[] rtPostProcess;
public int iPPindex;
/// <summary>
/// Swaps between the two targets of a pair, 0 with 1 and 2 with 3, so one can be read while the
/// other is written; any other value is left unchanged.
/// </summary>
public void UpdatePPindex(){switch(iPPindex){case 0:iPPindex=1;break;case 1:iPPindex=0;break;case 2:iPPindex=3;break;case 3:iPPindex=2;break;}}
public void Initialize(){fsQuad=new bxFullScreenQuad();fsQuad3D=new bxFullScreenQuad3D();
txNormal=bxGame.content.Load<Texture2D>(@"textures\common\null_normal");txSpecular=bxGame.content.Load<Texture2D>(@"textures\common\null_material");
txPixel=bxGame.content.Load<Texture2D>(@"textures\common\pixel");
screenWidth=bxGame.device.PresentationParameters.BackBufferWidth;screenHeight=bxGame.device.PresentationParameters.BackBufferHeight;
// Slot 0 is the device's current viewport, and slots 1 and 2 are fixed 640 by 800 regions side by
// side.
viewports=new Viewport[3];viewports[0]=bxGame.device.Viewport;viewports[1]=new Viewport(0, 0, 640, 800);viewports[2]=new Viewport(640, 0, 640, 800);
rtPostProcess=new RenderTarget2D[4];
rtPostProcess[0]=new RenderTarget2D(bxGame.device,screenWidth,screenHeight,false,SurfaceFormat.Color,DepthFormat.None);
rtPostProcess[1]=new RenderTarget2D(bxGame.device,screenWidth,screenHeight,false,SurfaceFormat.Color,DepthFormat.None);
// These are half-width targets, for example 640 by 800 for a 1280 by 800 back buffer.
rtPostProcess[2]=new RenderTarget2D(bxGame.device,screenWidth/2,screenHeight,false,SurfaceFormat.Color,DepthFormat.None);
rtPostProcess[3]=new RenderTarget2D(bxGame.device,screenWidth/2,screenHeight,false,SurfaceFormat.Color,DepthFormat.None);
postProcessing=new bxPostProcess[1];
postProcessing[0]=new bxPostProcessBloom();}
/// <summary>
/// Writes targets 0 and 1 as PNG files at back buffer size, so the half-width pair is not captured.
/// </summary>
public void Screenshot(){Stream stream=File.Create("c:\\pp0.png");rtPostProcess[0].SaveAsPng(stream,bxGame.device.PresentationParameters.BackBufferWidth,bxGame.device.PresentationParameters.BackBufferHeight);stream.Close();
stream=File.Create("c:\\pp1.png");rtPostProcess[1].SaveAsPng(stream,bxGame.device.PresentationParameters.BackBufferWidth,bxGame.device.PresentationParameters.BackBufferHeight);stream.Close();}
/// <summary>
/// The local sizes shadow the fields. An 8 percent inset on each side of a 1280 by 720 buffer gives
/// a rectangle at (102,57) of 1075 by 604, drawn as a faint white overlay.
/// </summary>
public void ShowSafeArea(){float widthPercentageX=8f;float widthPercentageY=8f;float screenWidth=bxGame.device.PresentationParameters.BackBufferWidth;float screenHeight=bxGame.device.PresentationParameters.BackBufferHeight;
Rectangle safeArea=new Rectangle((int)(screenWidth*widthPercentageX/100.0f),(int)(screenHeight*widthPercentageY/100.0f),(int)(screenWidth*(100.0f-(widthPercentageX*2.0f))/100.0f),(int)(screenHeight*(100.0f-(widthPercentageY*2.0f))/100.0f));
bxGame.spriteBatch.Begin(SpriteSortMode.Immediate,BlendState.AlphaBlend);bxGame.spriteBatch.Draw(txPixel,safeArea,new Color(1.0f,1.0f,1.0f,0.025f));bxGame.spriteBatch.End();}
public void PostProcess(){
postProcessing[0].Process();
}/// <summary>
/// Draws the current post-process target over the whole back buffer.
/// </summary>
public virtual void DrawToScreen(){bxGame.spriteBatch.Begin(SpriteSortMode.Immediate,BlendState.Opaque);bxGame.spriteBatch.Draw(rtPostProcess[iPPindex],new Rectangle(0,0,screenWidth,screenHeight),Color.White);bxGame.spriteBatch.End();}
public virtual void Render(int inScene,bxFPSCamera inCamera){}public virtual void RenderScene(int inScene,bxFPSCamera inCamera){}
public virtual void SetCubemap(ref TextureCube txCubemap){}
public void RenderParticles(bxFPSCamera inCamera){bxGame.particleManager.Render(inCamera);}
public virtual void Start(){}
/// <summary>
/// Resets the render target to the back buffer so that later drawing reaches the screen.
/// </summary>
public virtual void End(){bxGame.device.SetRenderTarget(null);}
}}
