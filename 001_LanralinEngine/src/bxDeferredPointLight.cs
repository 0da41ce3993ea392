/*
 * Point light data, plus a matrix that looks straight down from the light's position through a
 * square 90-degree frustum.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
namespace Lanralin.Engine{public class bxDeferredPointLight{
public Vector3 position;
public float intensity;
public float radius;
public Color color;

public bxDeferredPointLight(){}
public bxDeferredPointLight(Vector3 inPosition,Color inColor,float inIntensity,float inRadius){position=inPosition;color=inColor;intensity=inIntensity;radius=inRadius;}
public Matrix ViewMatrix(){return Matrix.Identity;}
public Matrix WorldViewProjection(){ 
Vector3 direction=new Vector3(0, -1, 0);
// Turning Vector3.Up by 90 degrees about X gives (0,0,1), so the up vector is not parallel to the
// downward look direction (0,-1,0).
Matrix rotation=Matrix.CreateRotationX(MathHelper.Pi/2);
Matrix projection=Matrix.CreatePerspectiveFieldOfView(MathHelper.Pi/2,1,0.1f,1000);
Matrix view=Matrix.CreateLookAt(position,position+direction,Vector3.Transform(Vector3.Up,rotation));return view*projection;}
}}
