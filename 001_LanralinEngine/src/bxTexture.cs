/*
 * Loads a diffuse, normal and material texture set by the name suffixes _d, _n and _m, falling
 * back to shared default textures whenever a load throws.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
namespace Lanralin.Engine{public class bxTexture{
public Texture2D diffuse,normal,material;
public bxTexture(){}
public bxTexture(string filename){
// A trailing _d is stripped, so both "rock_d" and "rock" lead to trying "rock_d" and then "rock"
// for the diffuse map, and "rock_n" and "rock_m" for the others.
if(filename.EndsWith("_d")){filename=filename.Substring(0,filename.Length-2);}
// Any exception from a load triggers the fallback, but the fallback loads are not guarded and
// throw if those assets are absent.
try {diffuse=bxGame.content.Load<Texture2D>(filename+"_d");bxGame.console.Write("Loaded diffuse map: "+filename+"_d");}
catch{try{diffuse=bxGame.content.Load<Texture2D>(filename);bxGame.console.Write("Loaded diffuse map: "+filename);}catch{diffuse=bxGame.content.Load<Texture2D>(@"textures\common\notfound");}}
try {normal=bxGame.content.Load<Texture2D>(filename+"_n");bxGame.console.Write("Loaded normal map: "+filename+"_n");}
catch{normal=bxGame.content.Load<Texture2D>(@"textures\common\null_normal");}
try {material=bxGame.content.Load<Texture2D>(filename+"_m");bxGame.console.Write("Loaded material map: "+filename+"_m");}
catch{material=bxGame.content.Load<Texture2D>(@"textures\common\null_material");}
}
/// <summary>
/// Each name gets only its own suffix, so an inNormal of "stone" loads "stone_n". Only the diffuse
/// map also retries the bare name, and a null name picks the default texture.
/// </summary>
public bxTexture(string inDiffuse,string inNormal,string inMaterial){
if(inDiffuse!=null){
try{diffuse=bxGame.content.Load<Texture2D>(inDiffuse+"_d");bxGame.console.Write("Loaded diffuse map: "+inDiffuse+"_d");}
catch{try{diffuse=bxGame.content.Load<Texture2D>(inDiffuse);bxGame.console.Write("Loaded diffuse map: "+inDiffuse);}catch{diffuse=bxGame.content.Load<Texture2D>(@"textures\common\notfound");}}
}else
diffuse=bxGame.content.Load<Texture2D>(@"textures\common\notfound");
if(inNormal!=null){
try{normal=bxGame.content.Load<Texture2D>(inNormal+"_n");bxGame.console.Write("Loaded normal map: "+inNormal+"_n");}
catch{normal=bxGame.content.Load<Texture2D>(@"textures\common\null_normal");}
}else{normal=bxGame.content.Load<Texture2D>(@"textures\common\null_normal");}
if(inMaterial!=null){
try{material=bxGame.content.Load<Texture2D>(inMaterial+"_m");bxGame.console.Write("Loaded material map: "+inMaterial+"_m");}
catch{material=bxGame.content.Load<Texture2D>(@"textures\common\null_material");}
}else{material=bxGame.content.Load<Texture2D>(@"textures\common\null_material");}
}}}
