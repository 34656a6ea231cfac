#ifdef GL_ES
precision mediump float;
#endif

// Darkens the picture: colour halved, alpha kept.
uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    vec4 color = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;
    gl_FragColor = vec4(color.rgb * 0.5, color.a);
}
