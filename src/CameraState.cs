using Eltador.BasicTypes;
using Eltador.Cad.Documents;
using Eltador.LocaleConverter;
using Eltador.RendererApi;
using GlmSharp;
using System.Numerics;
