/*
 * Directional light holding a colour and a direction, built on the shared view and projection
 * state of the base light.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
namespace Lanralin.Engine{public class bxDeferredDirectionalLight:bxDeferredLight{
public Vector3 direction;
public Color color;

public bxDeferredDirectionalLight():base(){}
/// <summary>
/// A direction of (0,-5,0) is stored as (0,-1,0), and a zero vector would give NaN components.
/// </summary>
public bxDeferredDirectionalLight(Color inColor,Vector3 inDirection){color=inColor;direction=Vector3.Normalize(inDirection);}
}}
