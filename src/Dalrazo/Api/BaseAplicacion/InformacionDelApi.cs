using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Swashbuckle.AspNetCore.SwaggerGen;
using System;

namespace Dalrazo.Api.BaseAplicacion {
	/// <summary>Holds descriptive information about the API.</summary>
	public class InformacionDelApi
	{
		/// <summary>Gets or sets the public description of API</summary>
		public String Descripcion { get; set; }
	}
}
