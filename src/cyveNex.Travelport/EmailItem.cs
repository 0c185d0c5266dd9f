/*
 * When the Travelport settings enable EmailItem, copies each passenger-information Email whose
 * EmailType is in the configured EmailTypes onto every passenger in the booking file. As a result,
 * one address is shared by all passengers.
 */
using cyveNex.Entities;
using cyveNex.Settings;
using System.Xml;

namespace cyveNex.Travelport
{
    public class EmailItem
    {
        public void ProcessXML(BookingFile bf, XmlDocument XmlDocument)
        {
            if (!(ApplicationConfiguration.GDSConfig as TravelportSettings).EmailItem) { return; }

            foreach (XmlNode node in XmlDocument.SelectNodes("/GIDS/BookingFareData/BookingData/PassengerInformation/Email"))
            {
                if ((ApplicationConfiguration.GDSConfig as TravelportSettings).EmailTypes.Contains(node["EmailType"].InnerText))
                {
                    foreach (Passenger pax in bf.Passengers)
                    {
                        pax.PaxData.EmailAddress.Add(node["EmailAddress"].InnerText);
                    }
                }
            }
        }
    }
}
