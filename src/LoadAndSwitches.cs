using Eltador.RendererApi;
