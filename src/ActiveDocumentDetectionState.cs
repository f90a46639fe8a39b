using Eltador.Cad.Abstractions;
