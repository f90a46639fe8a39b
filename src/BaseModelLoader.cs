using Eltador.Cad.Objects;
using Eltador.RendererApi;
using System.Collections.Concurrent;
using Eltador.RendererApi.EltadorAPI;
using Vec3 = Eltador.RendererApi.EltadorAPI.Vec3;
using Eltador.Renderer.Metrics;
using Eltador.RendererApi.Objects;
