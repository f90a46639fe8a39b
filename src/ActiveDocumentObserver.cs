using Eltador.Renderer;
