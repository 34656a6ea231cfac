#ifdef GL_ES
precision mediump float;
#endif

// 3x3 weighted blur. Registers: 0 screenW, 1 screenH, 2-5 _blurMatrix, one column each, so
// the weight of row r and column c is ps_uniforms_vec4[2 + c][r].
uniform vec4 ps_uniforms_vec4[6];
uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    vec2 uv = vTexCoord0.xy;
    vec2 dx = vec2(1.0 / ps_uniforms_vec4[0].x, 0.0);
    vec2 dy = vec2(0.0, 1.0 / ps_uniforms_vec4[1].x);
    vec4 sum =
        texture2D(ps_s0, uv - dy - dx) * ps_uniforms_vec4[2].x +
        texture2D(ps_s0, uv - dy) * ps_uniforms_vec4[3].x +
        texture2D(ps_s0, uv - dy + dx) * ps_uniforms_vec4[4].x +
        texture2D(ps_s0, uv - dx) * ps_uniforms_vec4[2].y +
        texture2D(ps_s0, uv) * ps_uniforms_vec4[3].y +
        texture2D(ps_s0, uv + dx) * ps_uniforms_vec4[4].y +
        texture2D(ps_s0, uv + dy - dx) * ps_uniforms_vec4[2].z +
        texture2D(ps_s0, uv + dy) * ps_uniforms_vec4[3].z +
        texture2D(ps_s0, uv + dy + dx) * ps_uniforms_vec4[4].z;
    gl_FragColor = sum * vFrontColor;
}
