// Default2's pixel shader: texture times vertex colour, lit by the ambient light colour, its alpha
// scaled by AlphaBW; BLACK_AND_WHITE turns the result grey, SEPIA brown.
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    vec4 colour = texture2D(xTexture, vTexCoord0.xy) * vFrontColor;
    colour.rgb *= ambientLightColor.rgb;
    colour.a *= AlphaBW;
#if defined(BLACK_AND_WHITE) || defined(SEPIA)
    float grey = dot(colour.rgb, vec3(0.299, 0.587, 0.114));
#ifdef SEPIA
    colour.rgb = min(grey * vec3(1.07, 0.74, 0.43), vec3(1.0));
#else
    colour.rgb = vec3(grey);
#endif
#endif
    gl_FragColor = colour;
}
