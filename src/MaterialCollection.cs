using Eltador.Renderer;
using System.ComponentModel;
