/*
 * Routes phone entries and DI free-text lines into passenger contact lists according to the
 * PaxItemsConfig entries in the Travelport settings. ProcessPhoneXML handles Phone elements with
 * configs of EntryType P, and ProcessDIXML handles the given DI nodes with configs of EntryType
 * DI. Both apply each config's Mask and pass the match to ProcessData. One node can be processed
 * by several configs, so a value may be added more than once.
 */
using cyveNex.Entities;
using cyveNex.Settings;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace cyveNex.Travelport
{
    public class PaxItem
    {
        public void ProcessPhoneXML(BookingFile bf, XmlDocument xmlDocument, Transaction importTransaction)
        {
            if (xmlDocument == null) { return; }

            foreach (XmlNode xmlNode in xmlDocument.SelectNodes("/GIDS/BookingFareData/BookingData/PassengerInformation/Phone"))
            {
                foreach (TravelportPaxItemConfig config in (ApplicationConfiguration.GDSConfig as TravelportSettings).PaxItemsConfig)
                {
                    if (config.Item == true && config.EntryType == "P")
                    {
                        // An empty TypeFlag accepts every phone; otherwise TypeFlag must equal the
                        // node's Type text.
                        if (string.IsNullOrEmpty(config.TypeFlag) || config.TypeFlag == xmlNode["Type"].InnerText)
                        {
                            var regex = new Regex(config.Mask);
                            Match match = regex.Match(xmlNode["PhoneNbr"].InnerText);
                            ProcessData(config, match, bf, xmlNode, importTransaction);
                        }
                    }
                }
            }
        }

        public void ProcessDIXML(BookingFile bf, XmlNodeList DIXmlNodes, Transaction importTransaction)
        {
             foreach (XmlNode xmlNode in DIXmlNodes)
             {   
                foreach (TravelportPaxItemConfig config in (ApplicationConfiguration.GDSConfig as TravelportSettings).PaxItemsConfig)
                {
                    if (config.Item == true && config.EntryType == "DI")
                    {
                        // Here TypeFlag is compared with the Keyword text, which lets a config
                        // limit itself to one DI keyword.
                        if (string.IsNullOrEmpty(config.TypeFlag) || config.TypeFlag == xmlNode["Keyword"].InnerText)
                        {
                            var regex = new Regex(config.Mask);
                            Match match = regex.Match(xmlNode["FreeText"].InnerText);
                            ProcessData(config, match, bf, xmlNode, importTransaction);
                        }
                    }
                }
            }
        }

        private void ProcessData(TravelportPaxItemConfig config, Match match, BookingFile bf, XmlNode node, Transaction importTransaction)
        {
            // Failed matches are ignored without a warning. Mask is expected to supply a value
            // group and may also supply a pax_name group.
            if (match.Success)
            {
                try
                {
                    string value = match.Groups["value"].Value;
                    string name = match.Groups["pax_name"].Value;
                    // Passengers are matched by prefix on LAST/FIRST. For example, a pax_name of
                    // ABC/D picks the first passenger whose last name is ABC and whose first name
                    // begins with D.
                    Passenger pax = bf.Passengers.FirstOrDefault(x => (x.LastName + "/" + x.FirstName).StartsWith(name, StringComparison.InvariantCulture));

                    // An empty pax_name would match any passenger by prefix, so it is rejected
                    // here and treated as no match.
                    if (!string.IsNullOrEmpty(name) && pax != null)
                    {
                        switch (config.ItemType)
                        {
                            case ItemType.Business:
                                pax.PaxData.BusinessPhone.Add(value);
                                break;
                            case ItemType.Mobile:
                                pax.PaxData.MobilePhone.Add(value);
                                break;
                            case ItemType.Home:
                                pax.PaxData.HomePhone.Add(value);
                                break;
                            case ItemType.Email:
                                // Email values pass through FormatEmail, which rewrites // as @
                                // and @ as a dot.
                                pax.PaxData.EmailAddress.Add(new Functions().FormatEmail(value));
                                break;
                        }
                    }
                    else if (!config.AlwaysMatch)
                    {
                        // When no passenger is named, a config whose AlwaysMatch is false gives
                        // the value to every passenger. When AlwaysMatch is true, the value is
                        // dropped.
                        foreach (Passenger p in bf.Passengers)
                        {
                            switch (config.ItemType)
                            {
                                case ItemType.Business:
                                    p.PaxData.BusinessPhone.Add(value);
                                    break;
                                case ItemType.Mobile:
                                    p.PaxData.MobilePhone.Add(value);
                                    break;
                                case ItemType.Home:
                                    p.PaxData.HomePhone.Add(value);
                                    break;
                                case ItemType.Email:
                                    p.PaxData.EmailAddress.Add(new Functions().FormatEmail(value));
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This warning says Phone Details for every item type, including DI and email
                    // entries, and it carries the node XML.
                    importTransaction.ParseWarnings.Add("Error Reading Phone Details: " + ex.Message + Environment.NewLine + node.OuterXml);
                }
            }
        }
    }
}
