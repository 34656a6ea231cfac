/*
 * Drives a screen-shake camera and a pool of ring-shaped particles. CameraManager turns a decaying
 * trauma value into random offset and zoom amounts, which other code reads from its static fields.
 * DrawEffects keeps up to 399 particles in an array. Each Update it moves them, interpolates their
 * radius, border and color, and removes expired or off-screen ones. Draw then builds every live
 * particle into one shared vertex and index buffer and renders them in a single triangle-list call
 * onto a transparent render target.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Circle_puzzle {
    struct CameraManager {
        private static readonly Random rand = new Random();
        public static int offsetX = 0, offsetY = 0, zoom = 0, maxOffset, maxZoom;
        public static float trauma;

        private static int currentDelay = 0;
        public static float passo = 0.01f;
        public static int timeDelay = 10;
        private static float Xrand, Yrand, zoomRand;
        /// <summary>
        /// Call once per frame. Trauma decays by 0.01 per call rather than per millisecond, so how
        /// long the shake lasts depends on the update rate.
        /// </summary>
        public static void Update(GameTime _gt) {
            if(trauma > 1f) {
                trauma = 1f;
            }

            // New random directions are picked only every timeDelay milliseconds, so the shake
            // jitters at a fixed rate instead of every frame. Xrand and Yrand fall in -1 to 0.999,
            // and zoomRand in 0 to 0.999.
            currentDelay -= _gt.ElapsedGameTime.Milliseconds;
            if(currentDelay <= 0) {
                Xrand = rand.Next(-1000,1000) / 1000f;
                Yrand = rand.Next(-1000,1000) / 1000f;
                zoomRand = rand.Next(0, 1000) / 1000f;
                
                currentDelay = timeDelay;
            }

            // f is taken before the decay and squares trauma, so the shake falls off quickly.
            // Trauma 0.5 gives f 0.25, and with maxOffset 20 and Xrand 0.5, offsetX is (int)(20 *
            // 0.25 * 0.5) = 2.
            float f = trauma * trauma;
            if(trauma > 0) {
                trauma -= 0.01f;
                if(trauma < 0) {
                    trauma = 0;
                }
            }

            zoom = (int)(((maxZoom) * f) * zoomRand);
            offsetX = (int)((maxOffset * f) * Xrand);
            offsetY = (int)((maxOffset * f) * Yrand);
        }
    }
    struct DrawEffects {
        public static BasicEffect _be;
        /// <summary>
        /// These buffers are shared by all circles drawn in a frame. They start at 255 vertices and
        /// 382 indices and are grown by EnsureSpace.
        /// </summary>
        private static VertexPositionColor[] _vertices = new VertexPositionColor[255];
        private static short[] _indices = new short[(_vertices.Length * 3) / 2];
        private static int _vertexCount = 0;
        private static int _indexCount = 0;

        /// <summary>
        /// Margin, radius and color each keep a start value, a target and a current interpolated
        /// value. Draw reads only the current values.
        /// </summary>
        public struct CircleParticle {
            public Vector2 speed;
            public Vector2 pos;

            public int currentLifetime;
            public int currentRadius;
            public int currentMargin;

            public int targetMargin;
            public int targetRadius;

            public int lifetime;
            public int radius;
            public int margin;

            public Color currentCor;
            public Color targetCor;
            public Color cor;

            public CircleParticle(Vector2 _pos, Vector2 _speed, int _margin, int _targetMargin, int _radius, int _targetRadius, int _lifetime, Color _cor, Color _targetCor) {
                pos = _pos;
                speed = _speed;
                margin = _margin; currentMargin = _margin; targetMargin = _targetMargin;
                radius = _radius; currentRadius = radius; targetRadius = _targetRadius;
                lifetime = _lifetime; currentLifetime = lifetime;
                cor = _cor; currentCor = cor; targetCor = _targetCor;
            }
        }
        public static int cParticlesIndex = 0;
        /// <summary>
        /// Live particles occupy indexes 0 to cParticlesIndex - 1 with no gaps.
        /// </summary>
        public static CircleParticle[] cParticles = new CircleParticle[400];
        public static float zoomF;
        public static int screenH, screenW;
        public static Texture2D tex;
        public static void Update(GameTime _gt) {
            for(int i = 0; i < cParticlesIndex; i++) {
                // c is a copy taken before the lifetime decrement, so the removal tests and the
                // lerp below see the value from the previous update.
                CircleParticle c = cParticles[i];
                cParticles[i].currentLifetime -= _gt.ElapsedGameTime.Milliseconds;

                if( c.pos.X - c.currentRadius > screenW ||
                    c.pos.Y - c.currentRadius > screenH ||

                    c.pos.X + c.currentRadius < 0 ||
                    c.pos.Y + c.currentRadius < 0 ||

                    c.currentLifetime < 0 ||
                    c.currentRadius == 0 || c.currentCor.A <= 0) {

                    // Removes a particle by moving the last live one into slot i and shrinking the
                    // count. The i-- makes the loop check the moved particle next. Order is not
                    // preserved.
                    cParticles[i--] = cParticles[--cParticlesIndex];
                    continue;
                }

                // This runs from 0 to 1 as the lifetime runs out: lifetime 1000 and
                // currentLifetime 250 give 0.75. Speed is added once per update, not scaled by
                // elapsed time.
                float lerpValue = (float)(c.lifetime - c.currentLifetime) / c.lifetime;
                cParticles[i].pos += c.speed;
                cParticles[i].currentMargin = (int)MathHelper.Lerp(c.margin, c.targetMargin, lerpValue);
                cParticles[i].currentRadius = (int)MathHelper.Lerp(c.radius, c.targetRadius, lerpValue);
                cParticles[i].currentCor = Color.Lerp(c.cor, c.targetCor, lerpValue);
            }
        }

        public static void AddcParticles(Vector2 _pos, Vector2 _speed, int _margin, int _targetMargin, int _radius, int _targetRadius, int _lifetime, Color _cor, Color _targetCor) {
            // Drops the particle when the pool is full. Because the test uses + 1, at most 399 of
            // the 400 slots are ever used.
            if(cParticlesIndex + 1 >= cParticles.Length) return;
            cParticles[cParticlesIndex++] = new CircleParticle(_pos, _speed, _margin, _targetMargin, _radius, _targetRadius, _lifetime, _cor, _targetCor);
        }

        public static void Draw(RenderTarget2D surface, GraphicsDevice g) {
            g.SetRenderTarget(surface);
            g.Clear(Color.Transparent);

            for(int i = 0; i < cParticlesIndex; i++) {
                DrawCircleS(cParticles[i].pos, 
                    cParticles[i].currentRadius, cParticles[i].currentMargin, 
                    cParticles[i].currentCor);
                
            }

            // The view combines a camera looking down -Z with an orthographic projection whose top
            // is 0 and bottom is surface.Height. Vertex positions are therefore surface pixels,
            // with Y pointing down.
            if(_vertexCount != 0) {
                _be.View =
                    Matrix.CreateLookAt(new Vector3(0, 0, 3), new Vector3(0, 0, 0), new Vector3(0, 1, 0))
                    * Matrix.CreateOrthographicOffCenter(0, surface.Width, surface.Height, 0, -100, 100);
                _be.VertexColorEnabled = true;
                foreach(EffectPass p in _be.CurrentTechnique.Passes) {
                    p.Apply();
                    g.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, _vertices, 0, _vertexCount, _indices, 0, _indexCount / 3);
                }

                // The counts are reset so the next frame's circles start at the beginning of the
                // buffers.
                _vertexCount = 0;
                _indexCount = 0;
            }
            g.SetRenderTarget(null);
        }

        public static void DrawCircleS(Vector2 pos, int radius, int borderLen, Color cor) {
            // The segment count grows with the radius so larger circles stay smooth. Radius 10
            // gives 33 segments, 66 vertices and 198 indices.
            int faces = 3 * radius + 3;
            EnsureSpace(faces * 6, faces * 4);

            // f is the inner radius. A borderLen of zero or less makes f 0, which collapses the
            // inner ring to the center for a filled disc. A borderLen of 3 on radius 10 draws a
            // ring from 7 to 10.
            int f = radius - (borderLen > 0 ? borderLen : radius);
            // Outer ring vertices fill slots _vertexCount to _vertexCount + faces - 1, and inner
            // ones fill the next faces slots. Each segment adds two triangles joining outer i,
            // outer i+1, inner i+1 and inner i. The modulo wraps the last segment back to the
            // first vertex.
            for(int i = 0; i < faces; i++) {
                _indices[_indexCount++] = (short)(_vertexCount + i);
                _indices[_indexCount++] = (short)(_vertexCount + ((1 + i) % faces));
                _indices[_indexCount++] = (short)(_vertexCount + faces + i);

                _indices[_indexCount++] = (short)(_vertexCount + ((1 + i) % faces));
                _indices[_indexCount++] = (short)(_vertexCount + faces + ((1 + i) % faces));
                _indices[_indexCount++] = (short)(_vertexCount + faces + i);

                double angle = ((Math.PI * 2) / faces) * i;
                // Sin and cos are truncated to three decimals, and negating the angle sets the
                // winding direction.
                Vector3 circlePoint = new Vector3(radius * ((int)(Math.Sin(-angle) * 1000) / 1000f), radius * ((int)(Math.Cos(-angle) * 1000) / 1000f), 0);
                Vector3 circlePoint2 = new Vector3(f * ((int)(Math.Sin(-angle) * 1000) / 1000f), f * ((int)(Math.Cos(-angle) * 1000) / 1000f), 0);
                _vertices[_vertexCount + i] = new VertexPositionColor(new Vector3(pos.X,pos.Y,0) + circlePoint, cor);
                _vertices[_vertexCount + faces + i] = new VertexPositionColor(new Vector3(pos.X, pos.Y, 0) + circlePoint2, cor);
            }

            _vertexCount += faces * 2;
        }

        private static void EnsureSpace(int indexSpace, int vertexSpace) {
            // Each buffer grows to the larger of the needed size and double its current size, so
            // repeated small requests do not resize on every call.
            if(_indexCount + indexSpace >= _indices.Length) {
                Array.Resize(ref _indices, Math.Max(_indexCount + indexSpace, _indices.Length * 2));
            }
            if(_vertexCount + vertexSpace >= _vertices.Length) {
                Array.Resize(ref _vertices, Math.Max(_vertexCount + vertexSpace, _vertices.Length * 2));
            }
        }
    }
}
