/*
 * Holds tuning values for a vehicle: forward and reverse speeds, a 30-degree maximum turn angle
 * and a turn speed of pi.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
namespace Lanralin.Engine{class bxVehicle{
public float ForwardSpeed = 30;
public float BackwardSpeed = -13;
public float MaximumTurnAngle = (float)(Math.PI/6); //This value will be in radians
public float TurnSpeed = (float)Math.PI;
}}
