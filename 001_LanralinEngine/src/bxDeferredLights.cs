/*
 * Abstract base for deferred lights that keeps view and projection matrices and recomputes their
 * product whenever either property is set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
namespace Lanralin.Engine{public abstract class bxDeferredLight{
protected Matrix view;public Matrix View{get{return view;}set{UpdateView(value);}}
protected Matrix projection;public Matrix Projection{get{return projection;}set{UpdateProjection(value);}}
public Matrix ViewProjection;
public bool Shadows;

public bxDeferredLight(){}
public bxDeferredLight(Vector3 inPosition,Color inColor,float inIntensity,float inRadius){}
private void UpdateView(Matrix inView){
// ViewProjection is consistent only once both properties have been set, and a direct write to it
// lasts only until the next View or Projection assignment.
view=inView;ViewProjection=view*projection;
}private void UpdateProjection(Matrix inProjection){
projection=inProjection;ViewProjection=view*projection;}
}}
