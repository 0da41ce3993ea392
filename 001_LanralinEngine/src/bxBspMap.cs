/*
 * Loads a compiled BSP map and turns it into render-ready state: the constructor reads the map
 * content, resolves entity records into lights and cameras, and uploads vertex and index data to
 * GPU buffers once. Afterwards the object answers spatial queries by walking the node tree to a
 * leaf and cluster and by testing cluster visibility in the packed visibility data. Each render
 * method binds its own buffers and effect parameters before drawing. The sky sphere pass restores
 * default culling and depth afterwards, the geometry pass sets those defaults first, the wireframe
 * pass leaves its states set, and the shadow pass sets no device state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Lanralin.Content;
using VertexPosition = Lanralin.Content.VertexPosition;

namespace Lanralin.Engine
{
    public class bxBspMap
    {
        /// <summary>
        /// Deserialized map data that every other member reads; the group arrays
        /// vertexBufferOffsets, vertexBufferSizes, indexBufferOffsets and indexBufferSizes are
        /// indexed in parallel with textures.
        /// </summary>
        public BspMapContents contents;
        /// <summary>
        /// Draws triangles as lines while still culling counter-clockwise faces; only
        /// RenderWireframe uses it.
        /// </summary>
        public RasterizerState WireframeState;

        /// <summary>
        /// Only WorldMatrix reads position, and only RenderShadows uses that matrix; RenderGeometry
        /// and RenderWireframe draw with an identity world.
        /// </summary>
        public Vector3 position = Vector3.Zero;
        public Vector3 direction = new Vector3(1,0,0);

        /// <summary>
        /// One bxTexture per content texture, looked up by the same group index as the draw ranges.
        /// </summary>
        bxTexture[] textures;
        public List<bxDeferredSpotLight> spotLights;
        public List<bxDeferredPointLight> pointLights;
        public List<bxDeferredDirectionalLight> directionalLights;
        public Dictionary<string, BSPcamera> cameras;

        private VertexBuffer vertexBuffer;
        private IndexBuffer indexBuffer;

        private VertexBuffer vertexShadowBuffer;
        private IndexBuffer indexShadowBuffer;

        private Model skySphere;
        private TextureCube cubemap;
        public int getClusters() { return contents.vis.n_clusters; }
        /// <summary>
        /// Reorders axes by mapping (x, y, z) to (x, z, -y); for example (1, 2, 3) becomes (1, 3,
        /// -2). Entity origins and collected target positions both go through it, so differences
        /// between them are taken in the same axes.
        /// </summary>
        public Vector3 Swizzle(Vector3 v)
        {
            float z = v.Y;
            v.Y = v.Z;
            v.Z = -z;
            return v;
        }

        public bxBspMap(string filename)
        {
            WireframeState = new RasterizerState();
            WireframeState.FillMode = FillMode.WireFrame;
            WireframeState.CullMode = CullMode.CullCounterClockwiseFace;
            
            contents = bxGame.content.Load<BspMapContents>("maps\\" + filename);
            cubemap = bxGame.content.Load<TextureCube>("maps\\default_cubemap");
            bxGame.renderManager.SetCubemap(ref cubemap);
            skySphere = bxGame.content.Load<Model>("models\\sphere");

            // Targets are collected first because the spot lights, directional lights and cameras
            // below look up their aim point by target name; a missing name makes that lookup
            // throw, and two targets with the same name make Add throw.
            Dictionary<string, Vector3> targets = new Dictionary<string, Vector3>();
            for (int i = 0; i < contents.entities.Length; i++)
            {
                if (contents.entities[i].data["classname"] == "lanralin_target")
                {
                    targets.Add(contents.entities[i].data["name"],
                        Swizzle(contents.entities[i].GetOrigin()));
                }
            }

            spotLights = new List<bxDeferredSpotLight>();
            for (int i = 0; i < contents.entities.Length; i++)
            {
                if (contents.entities[i].data["classname"] == "lanralin_lights_spot")
                {
                    // The direction is the vector from the light to its target and is passed
                    // unnormalized, so its length equals the distance to the target.
                    spotLights.Add(new bxDeferredSpotLight(
                        Swizzle(contents.entities[i].GetOrigin()),
                        Color.White,  
                        contents.entities[i].GetIntensity(), 
                        targets[contents.entities[i].GetTarget()] - Swizzle(contents.entities[i].GetOrigin()),
                        contents.entities[i].GetAngle(),
                        1.0f
                        ));
                }
            }

            directionalLights = new List<bxDeferredDirectionalLight>();
            for (int i = 0; i < contents.entities.Length; i++)
            {
                if (contents.entities[i].data["classname"] == "lanralin_lights_directional")
                {
                    // The light's origin only serves to define its direction toward the target.
                    directionalLights.Add(new bxDeferredDirectionalLight(
                        Color.White,
                        targets[contents.entities[i].GetTarget()] - Swizzle(contents.entities[i].GetOrigin())
                        ));
                }
            }

            cameras = new Dictionary<string, BSPcamera>();
            for(int i = 0; i < contents.entities.Length; i++){
                if (contents.entities[i].data["classname"] == "lanralin_camera")
                {
                    // Camera names must be unique, because Dictionary.Add throws on a repeated
                    // key.
                    cameras.Add(contents.entities[i].data["name"],
                        new BSPcamera(
                          Swizzle(contents.entities[i].GetOrigin()),
                          targets[contents.entities[i].GetTarget()]));
                }
            }

            textures = new bxTexture[contents.textures.Length];
            for (int i = 0; i < contents.textures.Length; i++)
            {
                // A texture without a name gets an empty name instead of null.
                textures[i] = new bxTexture(contents.textures[i].name ?? "");
            }


            // All groups share one vertex buffer and one 16-bit index buffer; draws select each
            // group by offsets, so indices are relative to the group's base vertex.
            vertexBuffer = new VertexBuffer(bxGame.device, typeof(VertexPositionNormalTextureTangentBinormal), contents.vertexBuffers.Count(), BufferUsage.WriteOnly);
            vertexBuffer.SetData<VertexPositionNormalTextureTangentBinormal>(contents.vertexBuffers);
            indexBuffer = new IndexBuffer(bxGame.device, IndexElementSize.SixteenBits, contents.indexBuffers.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData<short>(contents.indexBuffers);

            // The position-only shadow mesh uses 32-bit indices; RenderWireframe draws it in one
            // call and RenderShadows binds its vertex buffer.
            vertexShadowBuffer = new VertexBuffer(bxGame.device, typeof(VertexPosition), contents.vertexShadowBuffer.Length, BufferUsage.WriteOnly);
            vertexShadowBuffer.SetData<VertexPosition>(contents.vertexShadowBuffer);
            indexShadowBuffer = new IndexBuffer(bxGame.device, IndexElementSize.ThirtyTwoBits, contents.indexShadowBuffer.Length, BufferUsage.WriteOnly);
            indexShadowBuffer.SetData<int>(contents.indexShadowBuffer);
        }

        //returns true when testCluster is visible from visCluster...
        public bool visTest(int visCluster, int testCluster)
        {
            // Missing visibility data, or a viewer outside every cluster (negative index), counts
            // as seeing everything.
            if (contents.vis.data == null || visCluster < 0)
            {
                return true;
            }

            // Each cluster owns clusterSize bytes with one bit per cluster: visCluster 2,
            // clusterSize 4 and testCluster 10 read byte 2*4 + 10/8 = 9 and test bit 10 & 7 = 2.
            int i = (visCluster * contents.vis.clusterSize) + (testCluster >> 3);
                byte visSet = contents.vis.data[i];

                return (visSet & (1 << (testCluster & 7))) != 0;
        }

        public int FindCluster(Vector3 position)
        {
            // The point is multiplied by 10 before the tree walk, so the planes are tested against
            // ten times the given coordinates.
            int leaf = FindLeaf(position*10);
            return contents.leaves[leaf].cluster;
        }

        public int FindLeaf(Vector3 position)
        {
            // The walk starts at node 0; a non-negative index names a node, and a negative one
            // ends the loop as a leaf encoded as -(leaf + 1).
            int index = 0;
            double distance = 0.0f;
            while (index >= 0)
            {
                
                distance = Vector3.Dot(contents.planes[contents.nodes[index].plane].normal, position) - contents.planes[contents.nodes[index].plane].distance;
                // Points on the plane (distance 0) or in front go to children[0], points behind it
                // to children[1].
                if (distance >= 0)
                {
                    index = contents.nodes[index].children[0];
                }
                else
                {
                    index = contents.nodes[index].children[1];
                }
            }

            // Decodes the leaf, so -1 gives leaf 0 and -5 gives leaf 4.
            return -index - 1;
        }

        public void RenderSkySphere(bxFPSCamera inCamera)
        {
            // Culling is off so the sphere's faces show from inside, and depth is tested but not
            // written, so the sky leaves the depth buffer unchanged.
            bxGame.device.RasterizerState = RasterizerState.CullNone;
            bxGame.device.DepthStencilState = DepthStencilState.DepthRead;

            // Only the first part of the first mesh is drawn.
            bxGame.device.Indices = skySphere.Meshes[0].MeshParts[0].IndexBuffer;
            bxGame.device.SetVertexBuffer(
                skySphere.Meshes[0].MeshParts[0].VertexBuffer,
                skySphere.Meshes[0].MeshParts[0].VertexOffset);

            bxDeferredRenderer.fxDeferredSkySphere.Parameters["p_mtx_View"].SetValue(inCamera.viewMatrix);
            bxDeferredRenderer.fxDeferredSkySphere.Parameters["p_mtx_Projection"].SetValue(inCamera.projectionMatrix);
            bxDeferredRenderer.fxDeferredSkySphere.Techniques[0].Passes[0].Apply();

            bxGame.device.DrawIndexedPrimitives(
                PrimitiveType.TriangleList,
                0,
                0,
                skySphere.Meshes[0].MeshParts[0].NumVertices,
                skySphere.Meshes[0].MeshParts[0].StartIndex,
                skySphere.Meshes[0].MeshParts[0].PrimitiveCount);

            // Puts culling and depth back to the defaults the other passes start from.
            bxGame.device.RasterizerState = RasterizerState.CullCounterClockwise;
            bxGame.device.DepthStencilState = DepthStencilState.Default; 
        }

        public void RenderGeometry(bxFPSCamera inCamera)
        {
            bxGame.device.RasterizerState = RasterizerState.CullCounterClockwise;
            bxGame.device.DepthStencilState = DepthStencilState.Default;

            // With an identity world matrix, the world-view and world-view-projection products
            // reduce to the camera's own matrices.
            bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_mtx_World"].SetValue(Matrix.Identity);
            bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_mtx_WorldView"].SetValue(Matrix.Identity * inCamera.viewMatrix);
            bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_mtx_WorldViewProjection"].SetValue(Matrix.Identity * inCamera.viewMatrix * inCamera.projectionMatrix);
            bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_f_FarClip"].SetValue(inCamera.FarPlane);

            bxGame.device.Indices = indexBuffer;
            bxGame.device.SetVertexBuffer(vertexBuffer);

            // One draw per group, skipping groups with no indices; each draw starts at the group's
            // base vertex, spans vertexBufferSizes[i] vertices and draws indexBufferSizes[i] / 3
            // triangles from indexBufferOffsets[i], so 300 indices give 100 triangles.
            for (int i = 0; i < contents.vertexBufferOffsets.Count(); i++)
            {
                if (contents.indexBufferSizes[i] > 0)
                {
                    // Textures and camera data are set per group and applied before each draw, so
                    // the pass picks up this group's maps.
                    bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_tx_Diffuse"].SetValue(textures[i].diffuse);
                    bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_tx_Normal"].SetValue(textures[i].normal);
                    bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_tx_Material"].SetValue(textures[i].material);
                    bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_f3_Tint"].SetValue(Vector3.One);
                    bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_v3_CameraPosition"].SetValue(inCamera.Position);

                    bxDeferredRenderer.fxDeferredRenderBuffers.Techniques[0].Passes[0].Apply();

                    bxGame.device.DrawIndexedPrimitives(
                        PrimitiveType.TriangleList,
                        contents.vertexBufferOffsets[i],
                        0,
                        contents.vertexBufferSizes[i],
                        contents.indexBufferOffsets[i],
                        contents.indexBufferSizes[i]/3);

                }
            }
        }


        public void RenderWireframe(bxFPSCamera inCamera)
        {
            // Depth is off so the whole wireframe shows through filled geometry; these states are
            // not restored afterwards.
            bxGame.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.None;
            bxGame.graphics.GraphicsDevice.BlendState = BlendState.Opaque;

            bxGame.graphics.GraphicsDevice.RasterizerState = WireframeState;

            bxDeferredRenderer.fxWireframe.Parameters["p_mtx_WorldViewProjection"].SetValue(Matrix.Identity * inCamera.viewMatrix * inCamera.projectionMatrix);

            bxGame.device.Indices = indexShadowBuffer;
            bxGame.device.SetVertexBuffer(vertexShadowBuffer);

            bxDeferredRenderer.fxWireframe.Techniques[0].Passes[0].Apply();

            // The whole shadow mesh is drawn in one call, every three indices forming one
            // triangle.
            bxGame.device.DrawIndexedPrimitives(
                PrimitiveType.TriangleList,
                0,
                0,
                contents.vertexShadowBuffer.Length,
                0,
                contents.indexShadowBuffer.Length / 3);
        }

        public void RenderShadows(bxDeferredLight inLight)
        {
            // Pairs the geometry index buffer with the position-only shadow vertex buffer and
            // draws the same per-group ranges as RenderGeometry.
            bxGame.device.Indices = indexBuffer;
            bxGame.device.SetVertexBuffer(vertexShadowBuffer);

            // Only spot lights set the light matrices; for any other light type the effect keeps
            // the values it last held.
            if (inLight is bxDeferredSpotLight)
            {
                bxDeferredRenderer.fxSpotLightShadowSM.Parameters["p_mtx_WorldLightView"].SetValue(WorldMatrix() * inLight.View);
                bxDeferredRenderer.fxSpotLightShadowSM.Parameters["p_mtx_WorldLightViewProjection"].SetValue(WorldMatrix() * inLight.View * inLight.Projection);
            }
            
            // The pass is applied once before the loop because no parameter changes between
            // groups.
            bxDeferredRenderer.fxSpotLightShadowSM.Techniques[0].Passes[0].Apply();

            for (int i = 0; i < contents.vertexBufferOffsets.Count(); i++)
            {
                if (contents.indexBufferSizes[i] > 0)
                {
                    bxGame.device.DrawIndexedPrimitives(
                        PrimitiveType.TriangleList,
                        contents.vertexBufferOffsets[i],
                        0,
                        contents.vertexBufferSizes[i],
                        contents.indexBufferOffsets[i],
                        contents.indexBufferSizes[i] / 3);
                }
            }
        }

        /// <summary>
        /// Translation-only world transform built from position; RenderShadows is its only caller.
        /// </summary>
        public Matrix WorldMatrix()
        {
            return Matrix.CreateTranslation(position);
        }
    }

    /// <summary>
    /// Stores a map camera's position and target and derives a unit viewing direction once at
    /// construction; if position equals target there is no direction to normalize.
    /// </summary>
    public class BSPcamera
    {
        public Vector3 position;
        public Vector3 target;
        public Vector3 direction;

        public BSPcamera(Vector3 inPosition, Vector3 intarget)
        {
            position = inPosition;
            target = intarget;
            direction = Vector3.Normalize(target - position);
        }
    }
}
