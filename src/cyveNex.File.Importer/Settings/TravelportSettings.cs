using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;

namespace cyveNex.Settings
{
    /// <summary>
    /// Travelport settings, all read once in the constructor. Three blocks each catch their own
    /// errors, so one failing block does not stop the others from loading.
    /// </summary>
    public class TravelportSettings
    {
        public TravelportSettings()
        {
            // If any read in this block throws, the rest of the block is skipped. Those properties
            // keep their initializer defaults: PCCElementName stays "TransactionPseudo" and the
            // lists stay empty. The error is only traced.
            try
            {
                ClientCodeMask = ApplicationConfiguration.ConfigParser.GetValue("travelport", "ClientCodeMask", string.Empty).Trim();
                ClientCodeXPath = ApplicationConfiguration.ConfigParser.GetValue("travelport", "ClientCodeXPath", string.Empty).Trim();
                ClientCodeRegex = ApplicationConfiguration.ConfigParser.GetValue("travelport", "ClientCodeRegex", string.Empty).Trim();
                PCCElementName = ApplicationConfiguration.ConfigParser.GetValue("travelport", "PCCElementName", "TransactionPseudo").Trim();

                // The four contact items are always added in this order: mobile, business, home,
                // email. Code that iterates PaxItemsConfig sees them in that order.
                var mobile = new TravelportPaxItemConfig
                {
                    Item = ApplicationConfiguration.ConfigParser.GetValue("travelport", "MobilePhoneItem", false),
                    Mask = ApplicationConfiguration.ConfigParser.GetValue("travelport", "MobilePhoneMask", string.Empty).Trim(),
                    TypeFlag = ApplicationConfiguration.ConfigParser.GetValue("travelport", "MobilePhoneType", string.Empty).Trim(),
                    AlwaysMatch = ApplicationConfiguration.ConfigParser.GetValue("travelport", "MobilePhoneAlwaysMatch", false),
                    EntryType = ApplicationConfiguration.ConfigParser.GetValue("travelport", "MobilePhoneEntryType", "P").Trim(),
                    ItemType = ItemType.Mobile
                };

                PaxItemsConfig.Add(mobile);

                var business = new TravelportPaxItemConfig
                {
                    Item = ApplicationConfiguration.ConfigParser.GetValue("travelport", "BusinessPhoneItem", false),
                    Mask = ApplicationConfiguration.ConfigParser.GetValue("travelport", "BusinessPhoneMask", string.Empty).Trim(),
                    TypeFlag = ApplicationConfiguration.ConfigParser.GetValue("travelport", "BusinessPhoneType", string.Empty).Trim(),
                    AlwaysMatch = ApplicationConfiguration.ConfigParser.GetValue("travelport", "BusinessPhoneAlwaysMatch", false),
                    EntryType = ApplicationConfiguration.ConfigParser.GetValue("travelport", "BusinessPhoneEntryType", "P").Trim(),
                    ItemType = ItemType.Business
                };

                PaxItemsConfig.Add(business);

                var home = new TravelportPaxItemConfig
                {
                    Item = ApplicationConfiguration.ConfigParser.GetValue("travelport", "HomePhoneItem", false),
                    Mask = ApplicationConfiguration.ConfigParser.GetValue("travelport", "HomePhoneMask", string.Empty).Trim(),
                    TypeFlag = ApplicationConfiguration.ConfigParser.GetValue("travelport", "HomePhoneType", string.Empty).Trim(),
                    AlwaysMatch = ApplicationConfiguration.ConfigParser.GetValue("travelport", "HomePhoneAlwaysMatch", false),
                    EntryType = ApplicationConfiguration.ConfigParser.GetValue("travelport", "HomePhoneEntryType", "P").Trim(),
                    ItemType = ItemType.Home
                };

                PaxItemsConfig.Add(home);

                var email = new TravelportPaxItemConfig
                {
                    Item = ApplicationConfiguration.ConfigParser.GetValue("travelport", "PhoneEmailItem", false),
                    Mask = ApplicationConfiguration.ConfigParser.GetValue("travelport", "PhoneEmailMask", string.Empty).Trim(),
                    TypeFlag = ApplicationConfiguration.ConfigParser.GetValue("travelport", "PhoneEmailType", string.Empty).Trim(),
                    AlwaysMatch = ApplicationConfiguration.ConfigParser.GetValue("travelport", "PhoneEmailAlwaysMatch", false),
                    EntryType = ApplicationConfiguration.ConfigParser.GetValue("travelport", "PhoneEmailEntryType", "P").Trim(),
                    ItemType = ItemType.Email
                };

                PaxItemsConfig.Add(email);

                EmailItem = ApplicationConfiguration.ConfigParser.GetValue("travelport", "EmailItem", false);

                var list = ApplicationConfiguration.ConfigParser.GetValue("travelport", "EmailTypes", string.Empty).Trim();
                // Splitting an empty string gives one empty entry, so EmailTypes is never empty
                // after this line. Entries are not trimmed: "A, B" yields "A" and " B".
                EmailTypes = list.Split(',').ToList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error reading Travelport configs: " + ex.Message);
            }

            try
            {
                // This relative path resolves against the process working directory.
                if (System.IO.File.Exists("TravelportCustomFieldsMap.xml"))
                {
                    // With no resolver, external references are not fetched. An inline DTD is
                    // still parsed.
                    var settings = new XmlReaderSettings
                    {
                        XmlResolver = null,
                        DtdProcessing = DtdProcessing.Parse
                    };

                    var xmlDoc = new XmlDocument { XmlResolver = null };

                    using (var sr = new StreamReader("TravelportCustomFieldsMap.xml"))
                    {
                        using (var reader = XmlReader.Create(sr, settings))
                        {
                            xmlDoc.Load(reader);
                        }
                    }

                    // Matches CustomField elements at any depth, in document order.
                    var fieldsList = xmlDoc.GetElementsByTagName("CustomField");

                    foreach (XmlNode node in fieldsList)
                    {
                        // A missing Name or Regex child makes the indexer return null and
                        // InnerText throw. The catch below then ends the loop: fields added so far
                        // stay and the rest are dropped.
                        var cf = new TravelportCustomField
                        {
                            Name = node["Name"].InnerText,
                            Regex = node["Regex"].InnerText
                        };

                        CustomFields.Add(cf);
                    }
                }
                else
                {
                    Trace.WriteLine("No CustomFieldMap File");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error loading CustomFieldsMap.xml: " + ex.Message);
            }

            try
            {
                // Replaces the initializer list. On failure HTLMask stays empty.
                HTLMask = ApplicationConfiguration.ConfigParser.GetArrayValue("travelport", "HTLMask").ToList();
            }
            catch (Exception pexc)
            {
                Trace.WriteLine("Error reading HTL Travelport configs: " + pexc.Message);
            }
        }

        public List<TravelportPaxItemConfig> PaxItemsConfig { get; } = new List<TravelportPaxItemConfig>();

        public string ClientCodeMask { get; set; }

        public string ClientCodeXPath { get; set; }

        public string ClientCodeRegex { get; set; }

        public string PCCElementName { get; set; } = "TransactionPseudo";

        public bool EmailItem { get; set; }

        public List<string> EmailTypes { get; } = new List<string>();

        public List<string> HTLMask { get; } = new List<string>();

        public List<TravelportCustomField> CustomFields { get; } = new List<TravelportCustomField>();
    }
}
