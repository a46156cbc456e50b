// Marcador en blanco: el contenido de este fichero, que inyecta la interfaz de Swagger, no se conoce.
