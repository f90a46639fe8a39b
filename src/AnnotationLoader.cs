using Eltador.Cad.Documents;
using Eltador.RendererApi;
using SkiaSharp;
using System.Collections.Concurrent;
using ImplFactory = Eltador.Renderer.AnnotationImplementationFactory;
