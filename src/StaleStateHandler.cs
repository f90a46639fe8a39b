using Eltador.Cad.Documents;
