/*
 * Holds string fields describing a device, with equality and hashing keyed only on Domain, so
 * Domain alone decides identity in hashed collections.
 */
using System;

namespace quadaRa.Core.Model.Ssdp
{
	public class SsdpItem
	{
		public string DeviceType { get; set; }

		public string FriendlyName { get; set; }

		public string Manufacturer { get; set; }

		public string ManufacturerUrl { get; set; }

		public string ModelDescription { get; set; }

		public string ModelName { get; set; }

		public string ModelNumber { get; set; }

		public string ModelUrl { get; set; }

		public string PresentationUrl { get; set; }

		public string SerialNumber { get; set; }

		public string Domain { get; set; }

	    public override bool Equals(object obj)
	    {
	        // An item with a null Domain never equals anything, not even itself, because the
	        // null-conditional chain yields null and falls back to false.
	        return (obj as SsdpItem)?.Domain?.Equals(Domain) ?? false;
	    }

	    public override int GetHashCode()
	    {
	        // A null Domain falls back to reference hashing, which stays consistent because such
	        // items equal nothing.
	        return Domain?.GetHashCode() ?? base.GetHashCode();
	    }
	}
}
