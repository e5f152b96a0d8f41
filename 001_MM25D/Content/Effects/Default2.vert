// Default2's vertex shader for VertexPositionNormalTexture geometry: the world, view and projection
// transform, the strip frame offset added to u, and the material colour handed on as the vertex colour
// (the varyings are named as SpriteBatch's vertex shader names them, so one pixel shader serves both).
uniform vec4 posFixup;
attribute vec4 Position0;
attribute vec4 TextureCoordinate0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    gl_Position = Position0 * world * view * projection;
    vTexCoord0 = vec4(TextureCoordinate0.x + xTextureAnimationOffset, TextureCoordinate0.y, 0.0, 0.0);
    vFrontColor = materialColor;
    // MonoGame's OpenGL conventions: flip y into render targets, half-pixel offset, depth range.
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
