namespace Torrarex.SharpDXEngine.Rendering.Renderers.Particles.Mercury {
    using System;
    using GameEngine.Maths;
    using SharpDX.Direct3D11;
    using GameEngine.Particles.Mercury;
    using GameEngine.Particles.Mercury.Emitters;
    using GameEngine.Particles.Mercury.Proxies;
    using Materials;
    using Core;
    using Geometry;
    using GameEngine.Rendering;

    /// <summary>
    /// Quad particle renderer is a simple renderer able to draw overlapping sprites at
    /// the desired position (particle) in the 3D space world.
    /// Each particle is represented as a quad billboarded to face the camera.
    ///
    /// Renderer renders all particles of one effect by generating quads arount those
    /// particles promptly after translating them into world space.
    /// A dynamic buffer is allocated to hold vertices of maximum particles size to be able to render
    /// all of the particles for all effects in scene.
    /// </summary>
    public class QuadParticleRenderer : ParticleRenderer {
        /// <summary>
        /// Constructs instance with default value.
        /// </summary>
        public QuadParticleRenderer() : this(2000) { }

        /// <summary>
        /// Constructs instance with up to given number of particles.
        /// </summary>
        /// <param name="maxParticles">Maximum number of particles.</param>
        public QuadParticleRenderer(int maxParticles) : base(maxParticles) {
        }

        /// <summary>
        /// Draws single emitter.
        /// </summary>
        /// <param name="emitter">Emitter to render.</param>
        /// <param name="material">Material with texture to be used.</param>
        /// <param name="iterator">Incremental iterator going through all active particles.</param>
        /// <param name="context">Render context.</param>
        protected override void RenderParticles(AbstractEmitter emitter, ITexturedMaterialImplementation material,
            ref ParticleIterator iterator, RenderContext context) {
            // Renderer renders either individual particles or effects.
            // Here: effects

            // Lock buffer and get offset
            var geometry = Geometry as DynamicQuadBufferGeometry;
            // Space is reserved for every active particle. offset is where this emitter's vertices
            // start in VertexData.
            geometry.Lock(emitter.ActiveParticlesCount * QuadGeometryData.VerticesPerQuad, out var offset);

            // Kept to compute the start index for DrawIndexed after offset has advanced.
            var initialOffset = offset;
            int numVertices = 0;

            var cameraPos = context.ConstantsPerFrame3D.CameraPosition;
            var rotAxis = emitter.BillboardRotationalAxis;

            // Height over width, e.g. a 64×128 texture gives 2, so quads are twice as tall as
            // wide.
            var invScaleRatio = (float) material.TextureHeight / material.TextureWidth;
            // Single.Epsilon is the smallest positive float, so this holds only for a ratio of
            // exactly 1.
            var scaleRatioIsUnity = Math.Abs(invScaleRatio - 1f) < Single.Epsilon;
            // Compared once per emitter rather than per particle.
            var transformIsIdentity = (Transform == Matrix.Identity);
            
            var vPos0 = QuadGeometryData.VertexPosition0;
            var vPos1 = QuadGeometryData.VertexPosition1;
            var vPos2 = QuadGeometryData.VertexPosition2;
            var vPos3 = QuadGeometryData.VertexPosition3;
            var uv0 = QuadGeometryData.Uv0;
            var uv1 = QuadGeometryData.Uv1;
            var uv2 = QuadGeometryData.Uv2;
            var uv3 = QuadGeometryData.Uv3;
            
            // do/while: the first particle is processed unconditionally, so callers must not pass
            // an empty emitter.
            var particle = iterator.First;
            do {                
                // Scale is part of the vertices since it should not change on screen
                float scale = particle.Scale * particle.BaseScale;
                var position = particle.Position;
                var particleRotation = particle.Rotation;
                var color = particle.Colour;

                // World matrix is not part of vertices since it varies for all particles of one effect
                bool applyTransform = true;
                Matrix world;
                if (transformIsIdentity) {
                    // Index 0 means no proxy. Without a renderer transform such a particle is
                    // already in world space.
                    if (particle.EffectProxyIndex > 0) {
                        world = ParticleEffectProxy.Proxies[particle.EffectProxyIndex].World;
                    }
                    else {
                        applyTransform = false;
                        world = Matrix.Identity;
                    }
                }
                else { // Here we need to use the max matrix depth for articulated stuff to be correct
                    // Under a renderer transform, FinalWorld is what DrawGeometry refreshed
                    // through SetFinalWorld. Index 0 still applies, as an identity multiply.
                    world = (particle.EffectProxyIndex > 0)
                        ? ParticleEffectProxy.Proxies[particle.EffectProxyIndex].FinalWorld 
                        : Matrix.Identity;
                }
                
                // Only M44 is set here; the translation row stays zero unless AffectingRotation
                // fills it below.
                var rotationMatrix = new Matrix { M44 = 1 };
                
                float scalexyz = scale;
                // Only the Y axis takes the aspect ratio, so X keeps the particle's scale.
                float scaley = scaleRatioIsUnity ? scale : scale * invScaleRatio;
                var cosy = (float) Math.Cos(particleRotation.Y);
                var cosx = (float) Math.Cos(particleRotation.X);
                var cosz = (float) Math.Cos(particleRotation.Z);
                var siny = (float) Math.Sin(particleRotation.Y);
                var sinx = (float) Math.Sin(particleRotation.X);
                var sinz = (float) Math.Sin(particleRotation.Z);
                
                // Create rotation matrix with applied scaling in one step
                var a = cosx*cosz;
                var b = cosx*sinz;
                var c = siny*sinx;
                rotationMatrix.M11 = ((a + c*sinz)*scalexyz);
                rotationMatrix.M12 = cosy*sinz*scalexyz;
                rotationMatrix.M13 = (siny*b-sinx*cosz)*scalexyz;
                rotationMatrix.M21 = (c*cosz - b)*scaley;
                rotationMatrix.M22 = cosy*cosz*scaley;
                rotationMatrix.M23 = (sinx*sinz + siny*a)*scaley;
                rotationMatrix.M31 = cosy*sinx;
                rotationMatrix.M32 = -siny;
                rotationMatrix.M33 = cosy*cosx;

                // Construct billboard matrix (so that the quadrilateral faces camera) if needed
                var billboardStyle = emitter.BillboardStyle;
                // AffectingRotation puts the particle position in the matrix and does no camera
                // facing. The other styles leave translation to the billboard matrix.
                if (billboardStyle == BillboardStyle.AffectingRotation) {
                    rotationMatrix.M41 = position.X;
                    rotationMatrix.M42 = position.Y;
                    rotationMatrix.M43 = position.Z;

                    if (applyTransform) {                        
                        rotationMatrix = Matrix.Multiply(rotationMatrix, world);
                    }
                }
                else {
                    if (applyTransform) {
                        // The billboard is built from the world-space position, since it is
                        // measured against the camera position.
                        Vector3.TransformCoordinate(ref position, ref world, out var np);
                        position = np;
                    }
                    
                    Matrix bb;
                    if (emitter.BillboardStyle == BillboardStyle.FullyFacingCamera) {
                        Matrix.Billboard(ref position, ref cameraPos, ref Up, ref Forward, out bb);
                    }
                    else if (emitter.UseVelocityAsBillboardAxis) {
                        Matrix.ConstrainedBillboard(ref position, ref cameraPos, ref particle.Velocity, Forward, null, out bb);
                    }
                    else {
                        Matrix.ConstrainedBillboard(ref position, ref cameraPos, ref rotAxis, Forward, null, out bb);
                    }

                    // Row vectors: rotation and scale are applied first, then the billboard's
                    // orientation and translation.
                    rotationMatrix = Matrix.Multiply(rotationMatrix, bb);                    
                }

                Vector3 worldPos0; Vector3 worldPos1; Vector3 worldPos2; Vector3 worldPos3;
                Vector3.TransformCoordinate(ref vPos0, ref rotationMatrix, out worldPos0);
                Vector3.TransformCoordinate(ref vPos1, ref rotationMatrix, out worldPos1);
                Vector3.TransformCoordinate(ref vPos2, ref rotationMatrix, out worldPos2);
                Vector3.TransformCoordinate(ref vPos3, ref rotationMatrix, out worldPos3);

                var clr = new Color4(color);
                var vert0 = new Vector4(worldPos0, 1f);
                var vert1 = new Vector4(worldPos1, 1f);
                var vert2 = new Vector4(worldPos2, 1f);
                var vert3 = new Vector4(worldPos3, 1f);

                // Quads that do not fit are dropped while the loop keeps going. numVertices counts
                // only written quads, so the draw matches what was stored.
                if (offset + QuadGeometryData.VerticesPerQuad <= geometry.VertexData.Length) { // Ensure that there's enough space for next particle (quad vertices)
                    // Set vertex data
                    geometry.VertexData[offset++].UpdateData(ref vert0, ref clr, ref uv0);
                    geometry.VertexData[offset++].UpdateData(ref vert1, ref clr, ref uv1);
                    geometry.VertexData[offset++].UpdateData(ref vert2, ref clr, ref uv2);
                    geometry.VertexData[offset++].UpdateData(ref vert3, ref clr, ref uv3);
                    numVertices += QuadGeometryData.VerticesPerQuad;
                }
            } while (iterator.MoveNextReadOnly(ref particle));

            // Unlock comes before the draw so the written vertices are on the device.
            geometry.Unlock(context.Devices);

            var ctx = context.Devices.Context3D;
            // With four vertices and six indices per quad, 10 quads give 40 vertices and 60
            // indices. A start offset of 400 vertices gives start index 600. The base vertex is 0
            // because the indices address the whole buffer.
            ctx.DrawIndexed(
                (int) (numVertices * 0.5f * 3), // as number of indices = (numVertices * 3) / 2
                (int) (initialOffset * 0.25f * 6), // as number of indices = (offset * 6) / 4
                0); // See the dynamic quad buffer indices container
        }

        /// <summary>
        /// Allocates dynamic buffer and fills it with quads for current effect.
        /// </summary>
        /// <returns>Dynamic buffer based geometry.</returns>
        protected override IGeometry InitializeGeometry() {
            DynamicQuadBufferGeometry geometry =
                GameEngine.Core.EngineManagers.GeometryProvider.GetObject(typeof(DynamicQuadBufferGeometry)) as DynamicQuadBufferGeometry;
            // Sized once from MaxParticles, e.g. the default 2000 gives 8000 vertices and 12000
            // indices. MaxParticles raised later does not resize it.
            geometry.ResizeBuffer(MaxParticles * QuadGeometryData.VerticesPerQuad, MaxParticles * QuadGeometryData.IndicesPerQuad);
            return geometry;
        }

        /// <summary>
        /// Not readonly because they are passed by ref to Matrix.Billboard. They must not be
        /// reassigned.
        /// </summary>
        private static Vector3 Up = Vector3.UnitY;
        private static Vector3 Forward = Vector3.UnitZ;
    }
}
