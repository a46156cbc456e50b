/*
 * Swashbuckle document filter that adds a hand-written /batch entry to the generated OpenAPI
 * document. The entry describes one POST operation: its body bundles several complete HTTP
 * requests into a multipart/mixed body, and its response returns their answers in the same order
 * as a single multipart response. Apply builds the whole path item in memory, with a Markdown
 * description, a sample request and a sample response, and adds it under the key /batch. The path
 * collection is keyed by path, so if /batch is already present, for example from a controller
 * route, Paths.Add throws instead of replacing that entry.
 */
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.Collections.Generic;

namespace Dalrazo.Api.BaseAplicacion
{
    /// <summary>Filtro para describir la operación Batch en SwaggerUI</summary>
    public class FiltroDeOperacionBatch : IDocumentFilter
    {
        /// <summary>Agrega al documento la descripción del recurso de solicitudes por lotes.</summary>
        /// <param name="p_documento">Objeto con toda la definición de la API.</param>
        public void Apply( OpenApiDocument p_documento, DocumentFilterContext p_contexto )
        {
            // Summary and Description on the path item apply to the path as a whole, separate from
            // the text of the POST operation that is set on it next.
            var pathItem = new OpenApiPathItem
                           {
                                Summary = "Solicitudes por lotes",
                                Description = "Realiza multiples solicitudes como una única."
                           };

            // Only a Post key is added, so documentation tools show a single POST operation under
            // /batch. The operation Description is Markdown: the \r\n pairs give line breaks, the
            // ### lines become headings, and the ``` lines open and close code blocks with sample
            // headers. In the request example the body has three parts, each opened by two hyphens
            // plus the boundary and a Content-Type application/http line with msgtype=request.
            // Each part then holds a full request line, headers and an optional body: a PATCH
            // carrying a JSON Patch array of test and replace operations, a paged GET, and a GET
            // to another path. The closing boundary ends with two extra hyphens.
            pathItem.Operations = new Dictionary<OperationType, OpenApiOperation>()
                                  {
                                   {   OperationType.Post,
                                       new OpenApiOperation()
                                       {
                                            Summary = "Solicitudes por lotes" ,
                                            Description = "Permite realizar multiples peticiones como una única con el objeto "
                                                        + "de reducir el número de conexiones HTTP.\r\n"
                                                        + "\r\n"
                                                        + "### Formato de una solicitud por lotes\r\n"
                                                        + "\r\n"
                                                        + "Una solicitud por lotes es aquella que contiene varias solicitudes "
                                                        + "utilizando el tipo de contenido `multipart/mixed` con un parámetro "
                                                        + "`boundary`.\r\n"
                                                        + "\r\n"
                                                        + "```\r\n"
                                                        + "Content-Type: multipart/mixed; boundary=<limite de encapsulación>\r\n"
                                                        + "```\r\n"
                                                        + "\r\n"
                                                        + "Su cuerpo se divide en tantas partes como solicitudes combine, cada "
                                                        + "una de ellas delimitada por el límite de encapsulación. El límite de "
                                                        + "encapsulación se especifica en cada parte como una línea compuesta de "
                                                        + "únicamente dos guiones ('-') seguido del valor indicado en el parámetro "
                                                        + "`boundary`. \r\n"
                                                        + "\r\n"
                                                        + "```\r\n"
                                                        + "--<limite de encapsulacion>\r\n"
                                                        + "```\r\n"
                                                        + "\r\n"
                                                        + "Luego, cada parte empieza con su propia cabecera `Content-Type` "
                                                        + "`application/http` con el parámetro `msgtype` con el valor `request`\r\n"
                                                        + "\r\n"
                                                        + "```\r\n"
                                                        + "Content-type: application/http; msgtype=request\r\n"
                                                        + "```\r\n"
                                                        + "\r\n"
                                                        + "A su vez cada parte es una solicitud HTTP completa con su propio verbo, "
                                                        + "URL, cabeceras y cuerpo. \r\n"
                                                        + "\r\n"
                                                        + "```\r\n"
                                                        + "GET /tipos-pedido-venta/GRP?pagina=1&elementos=4 HTTP/1.1\r\n"
                                                        + "Host: localhost:5101\r\n"
                                                        + "```\r\n"
                                                        + "\r\n"
                                                        + "### Respuesta de una solicitud por lotes\r\n"
                                                        + "\r\n"
                                                        + "La respuesta de una solicitud por lotes es una unica respuesta HTTP con "
                                                        + "un tipo de contenido `multipart/batch` con su correspondiente parámetro "
                                                        + "`boundary`. \r\n"
                                                        + "\r\n"
                                                        + "Cada parte es una respuesta a una de las solicitudes en la solicitud "
                                                        + "por lotes, en el mismo orden que las solicitudes y al igual que en el "
                                                        + "cuerpo de la solicitud, viene delimitado por una línea con dos guiones "
                                                        + "('-') seguidos del límite de encapsulación definido en el parámetro "
                                                        + "`boundary` de la cabecera `Content-Type` de la respuesta.\r\n"
                                                        + "\r\n"
                                                        + "Del mismo modo en el que cada una de las partes de la solicitud eran "
                                                        + "solicitudes completas, cada parte de la respuesta contiene una "
                                                        + "respuesta HTTP completa, incluyendo un código de estado, unas cabeceras "
                                                        + "y un cuerpo. Y al igual que las partes de la petición, cada parte de la "
                                                        + "respuesta se inicia con una cabecera `Content-Type` con valor "
                                                        + "`application/http` y un parámetro `msgtype` con valor `request`.\r\n"
                                                        + "\r\n"
                                                        + "### Finalización\r\n"
                                                        + "\r\n"
                                                        + "Por ultimo, el cuerpo de toda petición por lotes debe terminar con una "
                                                        + "línea con dos guiones ('-'), el límite de encapsulación y otros dos "
                                                        + "guiones ('-')",
                                            Tags = new List<OpenApiTag>() 
                                                     { new OpenApiTag() 
                                                       { 
                                                            // The tag puts this operation in its own section of
                                                            // the rendered documentation under this name. The
                                                            // request sample is set as the example of the schema
                                                            // under multipart/mixed, while the 200 response
                                                            // sample is set directly as the example of the
                                                            // multipart/batch media type. In the response sample
                                                            // each part starts with msgtype=response and carries
                                                            // a status line, headers and body, in request order.
                                                            // The third part shows a 404 Not Found with an empty
                                                            // body, so a failed request inside the batch does
                                                            // not change the outer 200 status.
                                                            Name = "Solicitudes por lotes",
                                                            Description = "Realiza multiples solicitudes como una única." 
                                                       } 
                                                     },                                            
                                            RequestBody = new OpenApiRequestBody()
                                                          {
                                                              Content = new Dictionary<string, OpenApiMediaType>() 
                                                                        { 
                                                                            {   "multipart/mixed" , 
                                                                                new OpenApiMediaType()
                                                                                {
                                                                                    Schema = new OpenApiSchema()
                                                                                             {   
                                                                                                    Example = new OpenApiString
                                                                                                                  (   "--batch_e3b6819b-13c3-43bb-85b2-24b14122fed1\r\n"
                                                                                                                    + "Content-Type: application/http; msgtype=request\r\n"
                                                                                                                    + "\r\n"
                                                                                                                    + "PATCH /usuarios/dChiAaLVbCBElVUh HTTP/1.1\r\n"
                                                                                                                    + "Host: localhost:5101\r\n"
                                                                                                                    + "Content-Type: application/json; charset=utf-8\r\n"
                                                                                                                    + "Content-Length: 185\r\n"
                                                                                                                    + "\r\n"
                                                                                                                    + "[{\"op\":\"test\",\"path\":\"/tip_user\",\"value\":\"A\"},"
                                                                                                                    + "{\"op\":\"replace\",\"path\":\"/tip_user\",\"value\":\"C\"},"
                                                                                                                    + "{\"op\":\"test\",\"path\":\"/xxx_cod\",\"value\":\"1\"},"
                                                                                                                    + "{\"op\":\"replace\",\"path\":\"/xxx_cod\",\"value\":\"1\"}]\r\n"
                                                                                                                    + "\r\n"
                                                                                                                    + "--batch_e3b6819b-13c3-43bb-85b2-24b14122fed1\r\n"
                                                                                                                    + "Content-Type: application/http; msgtype=request\r\n"
                                                                                                                    + "\r\n"
                                                                                                                    + "GET /tipos-pedido-venta/GRP?pagina=1&elementos=4 HTTP/1.1\r\n"
                                                                                                                    + "Host: localhost:5101\r\n"
                                                                                                                    + "\r\n"
                                                                                                                    + "--batch_e3b6819b-13c3-43bb-85b2-24b14122fed1\r\n"
                                                                                                                    + "Content-Type: application/http; msgtype=request\r\n"
                                                                                                                    + "\r\n"
                                                                                                                    + "GET /xxx HTTP/1.1\r\n"
                                                                                                                    + "Host: localhost:5101\r\n"
                                                                                                                    + "\r\n"
                                                                                                                    + "--batch_e3b6819b-13c3-43bb-85b2-24b14122fed1--"
                                                                                                                  )
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                          },
                                            Responses = new OpenApiResponses()
                                            {
                                                { "200" , 
                                                        new OpenApiResponse()
                                                        {   
                                                            Description = "Respuestas de cada solicitud",
                                                            Content = new Dictionary<string, OpenApiMediaType>()
                                                                      {{   "multipart/batch",
                                                                           new OpenApiMediaType()
                                                                           {     
                                                                                 Example = new OpenApiString
                                                                                           (   "--059101e3-4c06-48d8-94db-a5bb1f38eae5\r\n"
                                                                                             + "Content-Type: application/http; msgtype=response\r\n"
                                                                                             + "\r\n"
                                                                                             + "HTTP/1.1 200 OK\r\n"
                                                                                             + "Content-Language: es-ES\r\n"
                                                                                             + "Content-Type: application/json; charset=utf-8\r\n"
                                                                                             + "api-supported-versions: 1.0\r\n"
                                                                                             + "\r\n"
                                                                                             + "{\"id\":\"dChiAaLVbCBElVUh\",\"email\":\"usuario@correo.example\",\"tip_user\":\"C\",\"xxx_cod\":1,\"nombre\":\"Cliente Nacional Ejemplo (CNE)\",\"empgrupo_cod\":\"GRP\",\"empgrupo_nom\":\"GRUPO EJEMPLO, S.A.\",\"emp_cod\":\"DEMO\",\"emp_nom\":\"EMPRESA EJEMPLO ( GRP - DEMO )\",\"idiomas_cod\":\"ING\",\"idiomas_des\":\"INGLES\",\"idioma\":\"en-GB\"}\r\n"
                                                                                             + "--059101e3-4c06-48d8-94db-a5bb1f38eae5\r\n"
                                                                                             + "Content-Type: application/http; msgtype=response\r\n"
                                                                                             + "\r\n"
                                                                                             + "HTTP/1.1 200 OK\r\n"
                                                                                             + "Content-Language: es-ES\r\n"
                                                                                             + "Content-Type: application/json; charset=utf-8\r\n"
                                                                                             + "api-supported-versions: 1.0\r\n"
                                                                                             + "\r\n"
                                                                                             + "[{\"cod\":\"*REV\",\"descrip\":\"Pedido de Revisiones\"},{\"cod\":\"AGT\",\"descrip\":\"pedidos\"},{\"cod\":\"ESPPED\",\"descrip\":\"Tipo de pedido ESPECIAL\"},{\"cod\":\"GEN03\",\"descrip\":\"generación auto. 03\"}]\r\n"
                                                                                             + "--059101e3-4c06-48d8-94db-a5bb1f38eae5\r\n"
                                                                                             + "Content-Type: application/http; msgtype=response\r\n"
                                                                                             + "\r\n"
                                                                                             + "HTTP/1.1 404 Not Found\r\n"
                                                                                             + "Content-Language: es-ES\r\n"
                                                                                             + "\r\n"
                                                                                             + "\r\n"
                                                                                             + "--059101e3-4c06-48d8-94db-a5bb1f38eae5--\r\n"
                                                                                           )
                                                                           }
                                                                        }}
                                                        }
                                                }
                                            }
                                       }
                                   }
                                  };

            // Agregar el recurso batch
            p_documento.Paths.Add( "/batch" ,
                                   pathItem );
            
            
        }
    }
}
