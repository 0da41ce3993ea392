/*
 * Loads a compiled mesh asset into GPU buffers, keeps its textures and a world transform, and
 * draws it either into the deferred geometry buffers or with the forward effect, depending on the
 * render manager's type. Each constructor builds two vertex buffers from the asset: a full
 * tangent-space one for shading and a position-only one for shadow passes, both drawn through one
 * 16-bit index buffer. The rotation setters rebuild the world matrix that both draw paths send to
 * the shaders.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Lanralin.Content;
using VertexPosition = Lanralin.Content.VertexPosition;
namespace Lanralin.Engine{public class bxObjModel:bxRenderable{bool isLoaded=true;bxTexture texture;public bxObjModelContents contents;
public VertexBuffer vertexBuffer,vertexShadowBuffer;public IndexBuffer indexBuffer;public Vector3 offset,position,direction;
/// <summary>
/// worldMatrix stays identity until a rotation property or WorldMatrix is set, and writing the
/// public rotation fields directly does not rebuild it.
/// </summary>
Matrix worldMatrix=Matrix.Identity;public float rotation,rotationX,rotationY,rotationZ;
public float RotationX{get{return rotationX;}set{rotationX=value;UpdateWorldMatrix();}}
public float RotationY{get{return rotationY;}set{rotationY=value;UpdateWorldMatrix();}}
public float RotationZ{get{return rotationZ;}set{rotationZ=value;UpdateWorldMatrix();}}
public Color tint;
public bxObjModel(string inFilename,Color inTint){Init(inFilename);tint=inTint;}
public bxObjModel(string inFilename){Init(inFilename);}
/// <summary>
/// Init resets offset, position, direction and tint to defaults, so the tinted constructor has to
/// assign its tint after calling it.
/// </summary>
public void Init(string filename){offset=Vector3.Zero;position=Vector3.Zero;direction=new Vector3(1.0f,0.0f,0.0f);tint=new Color(1.0f,1.0f,1.0f,1.0f);
contents=bxGame.content.Load<bxObjModelContents>(filename);
vertexBuffer=new VertexBuffer(bxGame.device,typeof(VertexPositionNormalTextureTangentBinormal),contents.vertexBuffer.Length,BufferUsage.WriteOnly);
vertexShadowBuffer=new VertexBuffer(bxGame.device,typeof(VertexPosition),contents.vertexShadowBuffer.Length,BufferUsage.WriteOnly);
vertexBuffer.SetData<VertexPositionNormalTextureTangentBinormal>(contents.vertexBuffer);
vertexShadowBuffer.SetData<VertexPosition>(contents.vertexShadowBuffer);
// Sixteen-bit indices can address at most 65536 vertices, so a mesh's vertex array must stay
// within that count.
indexBuffer=new IndexBuffer(bxGame.device,IndexElementSize.SixteenBits,contents.indexBuffer.Length,BufferUsage.WriteOnly);
indexBuffer.SetData<ushort>(contents.indexBuffer);
// The texture set is found from the model's own asset name by suffix: a model loaded as "crate"
// looks for "crate_d", "crate_n" and "crate_m".
texture=new bxTexture(filename);}
public bxObjModel(string filename,string inDiffuse,string inNormal,string inMaterial,Color inTint){
position=Vector3.Zero;direction=new Vector3(1.0f,0.0f,0.0f);
contents=bxGame.content.Load<bxObjModelContents>(filename);tint=inTint;
vertexBuffer=new VertexBuffer(bxGame.device,typeof(VertexPositionNormalTextureTangentBinormal),contents.vertexBuffer.Length,BufferUsage.WriteOnly);
vertexShadowBuffer=new VertexBuffer(bxGame.device,typeof(VertexPosition),contents.vertexShadowBuffer.Length,BufferUsage.WriteOnly);
vertexBuffer.SetData<VertexPositionNormalTextureTangentBinormal>(contents.vertexBuffer);
vertexShadowBuffer.SetData<VertexPosition>(contents.vertexShadowBuffer);
indexBuffer=new IndexBuffer(bxGame.device,IndexElementSize.SixteenBits,contents.indexBuffer.Length,BufferUsage.WriteOnly);
indexBuffer.SetData<ushort>(contents.indexBuffer);
texture=new bxTexture(inDiffuse,inNormal,inMaterial);}
/// <summary>
/// Rebuilds the buffers from an asset passed as an object; if it is not a bxObjModelContents,
/// contents becomes null and the first buffer creation throws.
/// </summary>
void ContentLoaded(object asset){isLoaded=true;contents=asset as bxObjModelContents;
vertexBuffer=new VertexBuffer(bxGame.device,typeof(VertexPositionNormalTextureTangentBinormal),contents.vertexBuffer.Length,BufferUsage.WriteOnly);
vertexShadowBuffer=new VertexBuffer(bxGame.device,typeof(VertexPosition),contents.vertexShadowBuffer.Length,BufferUsage.WriteOnly);
vertexBuffer.SetData<VertexPositionNormalTextureTangentBinormal>(contents.vertexBuffer);
vertexShadowBuffer.SetData<VertexPosition>(contents.vertexShadowBuffer);
indexBuffer=new IndexBuffer(bxGame.device,IndexElementSize.SixteenBits,contents.indexBuffer.Length,BufferUsage.WriteOnly);
indexBuffer.SetData<ushort>(contents.indexBuffer);}
/// <summary>
/// Binds the index buffer and the full vertex buffer and applies the render states held by the base
/// renderable before choosing an effect.
/// </summary>
public override void RenderGeometry(ref bxFPSCamera inCamera){ if(!isLoaded){return;}
bxGame.device.Indices=indexBuffer;bxGame.device.SetVertexBuffer(vertexBuffer);
bxGame.device.RasterizerState=rasterizerState;bxGame.device.DepthStencilState=depthStencilState;bxGame.device.BlendState=blendState;
if(bxGame.renderManager.type==bxRendererType.deferred){
bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_mtx_World"].SetValue(worldMatrix);
bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_mtx_WorldView"].SetValue(worldMatrix*inCamera.viewMatrix);
bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_mtx_WorldViewProjection"].SetValue(worldMatrix*inCamera.viewMatrix*inCamera.projectionMatrix);
bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_f_FarClip"].SetValue(inCamera.FarPlane);
bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_tx_Diffuse"].SetValue(texture.diffuse);bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_tx_Normal"].SetValue(texture.normal);bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_tx_Material"].SetValue(texture.material);
// Tint bytes are scaled to 0..1 and then multiplied by four, so the default white tint sends
// (4,4,4) and a tint of (64,128,255) sends about (1.0,2.0,4.0).
bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_f3_Tint"].SetValue(new Vector3(tint.R/255f,tint.G/255f,tint.B/255f)*4);bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_v3_CameraPosition"].SetValue(inCamera.Position);bxDeferredRenderer.fxDeferredRenderBuffers.Techniques[0].Passes[0].Apply();
}else if(bxGame.renderManager.type==bxRendererType.forward){
bxForwardRenderer.fxRender_tbn.Parameters["p_mtx_World"].SetValue(worldMatrix);
bxForwardRenderer.fxRender_tbn.Parameters["p_mtx_WorldView"].SetValue(worldMatrix*inCamera.viewMatrix);
bxForwardRenderer.fxRender_tbn.Parameters["p_mtx_WorldViewProjection"].SetValue(worldMatrix*inCamera.viewMatrix*inCamera.projectionMatrix);
// The inverse transpose of the world matrix keeps normals perpendicular to their surfaces when the
// world matrix scales unevenly.
bxForwardRenderer.fxRender_tbn.Parameters["p_mtx_InverseTransposeWorld"].SetValue(Matrix.Transpose(Matrix.Invert(worldMatrix)));
bxForwardRenderer.fxRender_tbn.Parameters["p_tx_Diffuse"].SetValue(texture.diffuse);bxForwardRenderer.fxRender_tbn.Parameters["p_tx_Material"].SetValue(texture.material);
bxForwardRenderer.fxRender_tbn.Parameters["p_f3_Tint"].SetValue(new Vector3(tint.R/255f,tint.G/255f,tint.B/255f)*4);bxForwardRenderer.fxRender_tbn.Parameters["p_v3_CameraPosition"].SetValue(inCamera.Position);bxForwardRenderer.fxRender_tbn.Techniques[0].Passes[0].Apply();}
// For the reach type neither branch runs, so this draw uses whichever pass was applied last. The
// triangle count is the index count divided by three, so 36 indices draw 12 triangles.
bxGame.device.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList,0,0,contents.vertexBuffer.Length,0,contents.indexBuffer.Length/3);}
/// <summary>
/// Draws depth geometry from the position-only buffer with the same index buffer and the shaded
/// vertex count, so the shadow array must line up with the shaded one index for index.
/// </summary>
public override void RenderShadows(bxDeferredLight inLight){ if(!isLoaded){return;}
bxGame.device.Indices=indexBuffer;bxGame.device.SetVertexBuffer(vertexShadowBuffer);
// Only spot lights update the light matrices; for any other light, the pass is applied with the
// matrices left by the previous spot light.
if(inLight is bxDeferredSpotLight){
bxDeferredRenderer.fxSpotLightShadowSM.Parameters["p_mtx_WorldLightView"].SetValue(worldMatrix*inLight.View);
bxDeferredRenderer.fxSpotLightShadowSM.Parameters["p_mtx_WorldLightViewProjection"].SetValue(worldMatrix*inLight.View*inLight.Projection);
}else{}bxDeferredRenderer.fxSpotLightShadowSM.Techniques[0].Passes[0].Apply();
bxGame.device.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList,0,0,contents.vertexBuffer.Length,0,contents.indexBuffer.Length/3);}
/// <summary>
/// The steps apply in order: offset translation, then Z, X and Y rotation, then translation to
/// position. Changing offset or position alone does not rebuild the matrix, and a later rotation
/// set replaces any matrix assigned through WorldMatrix.
/// </summary>
private void UpdateWorldMatrix(){worldMatrix = Matrix.CreateTranslation(offset) * Matrix.CreateRotationZ(rotationZ)*Matrix.CreateRotationX(rotationX)*Matrix.CreateRotationY(rotationY) * Matrix.CreateTranslation(position);}
public Matrix WorldMatrix {get{return worldMatrix;} set{worldMatrix=value;}}
}}
