namespace Dalrazo.ComunesApi.Middlewares
{
    /// <summary>
    /// Marca un ensamblado cuyos recursos incrustados bajo <c>wwwroot</c> se sirven como ficheros
    /// estáticos (<see cref="ConfiguracionDeLibsStaticFiles.UseLibsStaticFiles"/>).
    /// </summary>
    public interface IStaticFileLib
    {
    }
}
