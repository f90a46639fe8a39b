using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.License;
using Eltador.RendererApi;
using GlmSharp;
using System.Collections.Concurrent;
using Eltador.RendererApi.EltadorAPI;
using MaterialData = Eltador.Cad.Documents.MaterialData;
using MaterialType = Eltador.RendererApi.EltadorAPI.MaterialType;
