/*
 * Enriches locations and suppliers, and converts local times to UTC, by calling a reference web
 * API whose base path and access code come from ApplicationConfiguration.Options. Each lookup
 * builds a URL, fetches and deserializes JSON through GetReferenceResponse, and treats a Result of
 * 1 as success. Network or parse errors go to the trace and do not escape. The caller's data gets
 * fallback values instead, or the input time comes back.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Text;
using cyveNex.Entities;
using cyveNex.Settings;
using Newtonsoft.Json;

namespace cyveNex.Helpers {
    public class APIDataLookUp {
        /// <summary>
        /// Fills the location in place and returns the service's DateTimeConverted value. If the
        /// lookup fails or reports no success, it returns the input dateTime instead. A null
        /// location returns dateTime untouched.
        /// </summary>
        public DateTime GetLocation(Location location, DateTime dateTime) {
            if (location == null) {
                return dateTime;
            }
            var localDateTime = dateTime;
            LocationLookup locLookup;
            var url = new StringBuilder(ApplicationConfiguration.Options.ReferenceAPIPath);
            url.Append("/decode/location/");
            url.Append(location.LocationCode);
            url.Append("?access_id=" + ApplicationConfiguration.Options.ReferenceAPICode);
            // Seconds are sent as zero, so times are looked up to the minute.
            url.Append("&date_time=" + dateTime.ToString("yyyy-MM-dd HH:mm:00", CultureInfo.InvariantCulture));
            try {
                locLookup = GetReferenceResponse<LocationLookup>(url.ToString());
                if (locLookup.Result == 1) {
                    location.LocationName = locLookup.Name;
                    location.City = locLookup.City;
                    location.CountryCode = locLookup.CountryCode;
                    location.CountryName = locLookup.CountryName;
                    location.Lat = locLookup.Latitude;
                    location.Long = locLookup.Longitude;
                    location.TimeZone = locLookup.TimeZone;
                    localDateTime = locLookup.DateTimeConverted;
                }

            } catch (Exception e) {
                Trace.Write(e.Message);
            }
            //Added to eliminate blank in the output
            location.Lat = double.IsNaN(location.Lat) ? 0 : location.Lat;
            // These defaults apply whether or not the lookup succeeded. NaN coordinates become 0
            // and a missing time zone becomes UTC. Blank names fall back along a chain: name to
            // location code, city to name, and country name to country code.
            location.Long = double.IsNaN(location.Long) ? 0 : location.Long;
            location.TimeZone = string.IsNullOrEmpty(location.TimeZone) ? "UTC" : location.TimeZone;
            location.LocationName = string.IsNullOrEmpty(location.LocationName) ? location.LocationCode : location.LocationName;
            location.City = string.IsNullOrEmpty(location.City) ? location.LocationName : location.City;
            location.CountryCode = string.IsNullOrEmpty(location.CountryCode) ? string.Empty : location.CountryCode;
            location.CountryName = string.IsNullOrEmpty(location.CountryName) ? location.CountryCode : location.CountryName;
            return localDateTime;
        }

        /// <summary>
        /// Sets the name and type on the given supplier in place. A null supplier or an empty code
        /// returns with no lookup. On success it returns at once; otherwise the name falls back to
        /// the code and the type to an empty string.
        /// </summary>
        public void GetSupplierName(Supplier supplier) {
            try {
                if (supplier == null || string.IsNullOrEmpty(supplier.SupplierCode)) {
                    supplier = new Supplier { SupplierCode = string.Empty, SupplierName = string.Empty, SupplierType = string.Empty };
                    return;
                }
            } catch (ArgumentNullException) {
            }
            SupplierLookup supLookup;
            var url = new StringBuilder(ApplicationConfiguration.Options.ReferenceAPIPath);
            url.Append("/decode/supplier/");
            url.Append(supplier.SupplierCode);
            url.Append("?access_id=" + ApplicationConfiguration.Options.ReferenceAPICode);
            try {
                supLookup = GetReferenceResponse<SupplierLookup>(url.ToString());
                if (supLookup.Result == 1) {
                    supplier.SupplierName = supLookup.Name;
                    supplier.SupplierType = supLookup.Type;
                    return;
                }
            } catch (Exception e) {
                Trace.Write(e.Message);
            }
            supplier.SupplierName = string.IsNullOrEmpty(supplier.SupplierName) ? supplier.SupplierCode : supplier.SupplierName;
            supplier.SupplierType = string.IsNullOrEmpty(supplier.SupplierType) ? string.Empty : supplier.SupplierType;
        }

        /// <summary>
        /// Returns the service's UTC value for a local time in the named zone. An empty zone, a
        /// failed call or an unsuccessful result returns the input unchanged.
        /// </summary>
        public DateTime UpdateTime2UTC(DateTime dateTime, string timeZone) {
            if (string.IsNullOrEmpty(timeZone)) {
                return dateTime;
            }
            Convert2UtcLookup utcLookup;
            var url = new StringBuilder(ApplicationConfiguration.Options.ReferenceAPIPath);
            url.Append("/convert2utc/");
            url.Append(dateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            url.Append("?access_id=" + ApplicationConfiguration.Options.ReferenceAPICode);
            url.Append("&time_zone=" + timeZone);
            try {
                utcLookup = GetReferenceResponse<Convert2UtcLookup>(url.ToString());
                if (utcLookup.Result == 1) {
                    return utcLookup.UtcDateTime;
                }
            } catch (Exception e) {
                Trace.Write(e.Message);
            }
            return dateTime;
        }

        // Generic Version 
        public T GetReferenceResponse<T>(string path) {
            using (var client = new WebClient()) {
                // Escaping turns characters such as the space in the formatted date-time into
                // percent codes, while the query separators stay in place.
                var safePath = Uri.EscapeUriString(path);
                return JsonConvert.DeserializeObject<T>(client.DownloadString(safePath));
            }
        }
    }
}
