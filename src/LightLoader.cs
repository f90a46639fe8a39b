using Eltador.Cad.Documents;
using Eltador.License;
using Eltador.RendererApi;
using GlmSharp;
using LightData = Eltador.RendererApi.EltadorAPI.LightData;
using LightTypes = Eltador.RendererApi.EltadorAPI.LightTypes;
