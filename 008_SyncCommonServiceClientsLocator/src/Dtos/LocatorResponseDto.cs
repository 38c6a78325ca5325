/*
 * Holds the locator reply as it comes off the wire and turns it into entities.
 * LocatorResponseDto.ToEntity converts its nested PodDto through PodDto.ToEntity, then passes the
 * auth provider and tenant id to the LocatorResponse constructor. The URL strings are checked and
 * parsed into Uri values only at that step, not during deserialization.
 */
using Sync.Common.ServiceClients.Locator.Entities;

namespace Sync.Common.ServiceClients.Locator.Dtos
{
	public class LocatorResponseDto
	{
		public PodDto Pod { get; set; }

		public AuthProvider AuthProvider { get; set; }

		public string TenantId { get; set; }

		/// <summary>
		/// A reply with no pod makes Pod.ToEntity throw NullReferenceException here, before any
		/// entity is built.
		/// </summary>
		public Entities.LocatorResponse ToEntity()
		{
			var locatorResponse = new Entities.LocatorResponse(
				Pod.ToEntity(), AuthProvider, TenantId);
			
			return locatorResponse;
		}
	}

	public class PodDto
	{
		public string Id { get; set; }

		public string WebAppUrl { get; set; }

		public string AuthServiceUrl { get; set; }

		public string StorageServiceUrl { get; set; }

		public string MetadataServiceUrl { get; set; }

		public string KmsUrl { get; set; }

		public string MessageBusUrl { get; set; }

		public string DiagnosticServiceUrl { get; set; }

		public string DataServiceUrl { get; set; }
		
		public string UpdateServiceUrl { get; set; }

		public Pod ToEntity()
		{
			// The arguments follow the Pod constructor's parameter order, not this class's
			// property order, so swapping two strings would silently mix up endpoints.
			return new Pod(Id, AuthServiceUrl, WebAppUrl, DataServiceUrl,
				DiagnosticServiceUrl, KmsUrl, MessageBusUrl,
				MetadataServiceUrl, StorageServiceUrl, UpdateServiceUrl);
		}
	}
}
