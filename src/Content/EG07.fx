//
// EG07: shadow mapping from a spot light, bump mapping, animated bumps, a sky cube and a flat helper
//

float4x4 WorldViewProj, World, WorldView, LightViewProj, ViewToLightProj;
float3 lightPos, viewPos, LightDirVS;
float4 ambient, diffuse, specular;
float depthScale, depthBias, texScale, gloss, sMapX, sMapY, sBumpTexX, sBumpTexY, time, cosTheta;
bool pcf, shadowmapping, backProjectionCut;
texture Texture, lightMap, shadowmap, BumpMap;
TextureCube EnvMap;

sampler TexS = sampler_state { Texture = <Texture>; AddressU = Wrap; AddressV = Wrap; };
sampler LightS = sampler_state { Texture = <lightMap>; AddressU = Clamp; AddressV = Clamp; };
sampler ShadowS = sampler_state { Texture = <shadowmap>; AddressU = Clamp; AddressV = Clamp; MinFilter = Point; MagFilter = Point; MipFilter = Point; };
sampler BumpS = sampler_state { Texture = <BumpMap>; AddressU = Wrap; AddressV = Wrap; };
samplerCUBE EnvS = sampler_state { Texture = <EnvMap>; };

struct DepthOut { float4 Pos : POSITION0; float Depth : TEXCOORD0; };
struct LitOut { float4 Pos : POSITION0; float2 UV : TEXCOORD0; float3 N : TEXCOORD1; float4 WPos : TEXCOORD2; float4 VPos : TEXCOORD3; };
struct SkyOut { float4 Pos : POSITION0; float3 Dir : TEXCOORD0; };

// the light's view depth, scaled to 0..1
DepthOut ShadowVS(float4 p : POSITION0)
{
    DepthOut o;
    o.Pos = mul(p, WorldViewProj);
    o.Depth = o.Pos.w * depthScale;
    return o;
}

float4 ShadowPS(float d : TEXCOORD0) : COLOR0 { return float4(d, d, d, 1); }

// light reaching a point given in the light's clip space: spot cone, light map and shadow map
float Lit(float4 lp)
{
    float2 uv = lp.xy / lp.w * float2(0.5, -0.5) + 0.5;
    float d = lp.w * depthScale - depthBias;
    float s = 1;
    if (shadowmapping)
    {
        s = d < tex2D(ShadowS, uv).r;
        if (pcf)
            s = (s + (d < tex2D(ShadowS, uv + float2(sMapX, 0)).r) + (d < tex2D(ShadowS, uv + float2(0, sMapY)).r)
                + (d < tex2D(ShadowS, uv + float2(sMapX, sMapY)).r)) / 4;
    }
    if (backProjectionCut && lp.w < 0)
        s = 0;
    return s * (lp.w / length(lp.xyw) > cosTheta) * tex2D(LightS, uv).r;
}

float4 Shade(float2 uv, float3 N, float3 L, float3 V, float lit)
{
    float3 H = normalize(L + V);
    return tex2D(TexS, uv) * (ambient + lit * diffuse * saturate(dot(N, L))) + lit * specular * pow(saturate(dot(N, H)), gloss);
}

LitOut LitVS(float4 p : POSITION0, float3 n : NORMAL0, float2 uv : TEXCOORD0)
{
    LitOut o;
    o.Pos = mul(p, WorldViewProj);
    o.UV = uv * texScale;
    o.N = n;
    o.WPos = mul(p, World);
    o.VPos = mul(p, WorldView);
    return o;
}

// lit in world space
float4 DefPS(LitOut i) : COLOR0
{
    return Shade(i.UV, normalize(mul(i.N, (float3x3)World)), normalize(lightPos - i.WPos.xyz),
        normalize(viewPos - i.WPos.xyz), Lit(mul(i.WPos, LightViewProj)));
}

// lit in view space, the normal bent by the height differences of BumpMap
float4 Bump(LitOut i, float2 uv)
{
    float h = tex2D(BumpS, uv).r;
    float3 n = i.N + 4 * float3(h - tex2D(BumpS, uv + float2(sBumpTexX, 0)).r, 0, h - tex2D(BumpS, uv + float2(0, sBumpTexY)).r);
    return Shade(i.UV, normalize(mul(n, (float3x3)WorldView)), -LightDirVS, -normalize(i.VPos.xyz), Lit(mul(i.VPos, ViewToLightProj)));
}

float4 BumpPS(LitOut i) : COLOR0 { return Bump(i, i.UV); }
float4 AnimatedPS(LitOut i) : COLOR0 { return Bump(i, i.UV + time * 0.05); }

SkyOut SkyVS(float4 p : POSITION0)
{
    SkyOut o;
    o.Pos = mul(p, WorldViewProj);
    o.Dir = p.xyz;
    return o;
}

float4 SkyPS(SkyOut i) : COLOR0 { return texCUBE(EnvS, i.Dir); }

float4 HelperVS(float4 p : POSITION0) : POSITION0 { return mul(p, WorldViewProj); }
float4 HelperPS() : COLOR0 { return diffuse; }

technique def { pass p0 { VertexShader = compile vs_3_0 LitVS(); PixelShader = compile ps_3_0 DefPS(); } }
technique shadow { pass p0 { VertexShader = compile vs_3_0 ShadowVS(); PixelShader = compile ps_3_0 ShadowPS(); } }
technique shadowbump { pass p0 { VertexShader = compile vs_3_0 LitVS(); PixelShader = compile ps_3_0 BumpPS(); } }
technique shadowbumpanimated { pass p0 { VertexShader = compile vs_3_0 LitVS(); PixelShader = compile ps_3_0 AnimatedPS(); } }
technique sky { pass p0 { VertexShader = compile vs_3_0 SkyVS(); PixelShader = compile ps_3_0 SkyPS(); } }
technique helper { pass p0 { VertexShader = compile vs_3_0 HelperVS(); PixelShader = compile ps_3_0 HelperPS(); } }
