namespace Dalrazo.ComunesApi.Configuracion
{
    /// <summary>Opciones de la sección "Login".</summary>
    public class OpcionesDeConexionBd
    {
    }
}
