namespace Dalrazo.ComunesApi.Configuracion
{
    /// <summary>Opciones de la sección "Documentacion".</summary>
    public class OpcionesDeDocumentacion
    {
        /// <summary>Si se genera la documentación y su interfaz.</summary>
        public bool Habilitada { get; set; }

        /// <summary>Título del API; sin espacios y en minúsculas da el nombre del documento.</summary>
        public string Titulo { get; set; }

        /// <summary>Descripción cuando ningún módulo da la suya.</summary>
        public string Descripcion { get; set; }

        /// <summary>Carpeta con los ficheros XML de comentarios.</summary>
        public string Ruta { get; set; }
    }
}
