/*
 * Holds a scene's BSP maps and other renderables and forwards update, geometry, wireframe, sky and
 * shadow calls to them, with BSP maps handled before renderables where both are drawn.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace Lanralin.Engine{public class bxScene{
public List<bxBspMap> sceneBsps;public List<bxRenderable> sceneRenderables;
/// <summary>
/// A single counter i is shared by every loop, so a renderable must not call back into another loop
/// of the same scene while one is running.
/// </summary>
public bool renderSky;int i;

public bxScene(){sceneBsps=new List<bxBspMap>();sceneRenderables=new List<bxRenderable>();}
public void LoadBsp(string bspFile){sceneBsps.Add(new bxBspMap(bspFile));}
/// <summary>
/// Returns the just-added model, which is the last list entry, typed as object.
/// </summary>
public object LoadObjModel(string objFile, Color inColor){sceneRenderables.Add(new bxObjModel(objFile,inColor));return sceneRenderables[sceneRenderables.Count-1];}
public object LoadObjModel(string objFile){sceneRenderables.Add(new bxObjModel(objFile));return sceneRenderables[sceneRenderables.Count-1];}
public object LoadObjModel(string objFile,string inDiffuse, string inNormal, string inMaterial){return sceneRenderables[sceneRenderables.Count-1];}
public object LoadObjModel(string objFile,string inDiffuse, string inNormal, string inMaterial, Color inColor){sceneRenderables.Add(new bxObjModel(objFile,inDiffuse,inNormal,inMaterial,inColor));return sceneRenderables[sceneRenderables.Count-1];}
public object AddRenderable(bxRenderable inObject){sceneRenderables.Add(inObject);return sceneRenderables[sceneRenderables.Count-1];}
public void RenderGeometry(bxFPSCamera inCamera){for(i=0;i<sceneBsps.Count;i++){sceneBsps[i].RenderGeometry(inCamera);}
for(i=0;i<sceneRenderables.Count;i++){sceneRenderables[i].RenderGeometry(ref inCamera);}}
/// <summary>
/// Wireframe drawing covers only BSP maps, with counter-clockwise culling set first.
/// </summary>
public void RenderWireframe(bxFPSCamera inCamera){bxGame.device.RasterizerState=RasterizerState.CullCounterClockwise;
for(i=0;i<sceneBsps.Count;i++){sceneBsps[i].RenderWireframe(inCamera);}}
public void Update(){for(i=0;i<sceneRenderables.Count;i++){sceneRenderables[i].Update();}}
/// <summary>
/// The sky comes from the first BSP map, so renderSky needs at least one map loaded or the indexing
/// throws.
/// </summary>
public void RenderSkySphere(bxFPSCamera inCamera){if(renderSky==true){sceneBsps[0].RenderSkySphere(inCamera);}}
public void RenderShadows(bxDeferredLight inLight){for(i=0;i<sceneBsps.Count;i++){sceneBsps[i].RenderShadows(inLight);}
for(i=0;i<sceneRenderables.Count;i++){sceneRenderables[i].RenderShadows(inLight);}}

}}
