namespace Dalrazo.ComunesApi.Configuracion
{
    /// <summary>Opciones de la sección "Login:Jwt".</summary>
    public class OpcionesDeJwt
    {
        /// <summary>Emisor de los tokens.</summary>
        public string Emisor { get; set; }

        /// <summary>Audiencia de los tokens.</summary>
        public string Audiencia { get; set; }

        /// <summary>Clave con la que se firman los tokens de acceso.</summary>
        public string ClaveDeAcceso { get; set; }

        /// <summary>Clave con la que se firman los tokens de refresco.</summary>
        public string ClaveDeRefresco { get; set; }

        /// <summary>Clave con la que se firman los tokens de cambio de contraseña.</summary>
        public string ClaveDeCambioDePassword { get; set; }
    }
}
