/*
 * Holds a location as separate name and ID levels, from country down to bay or unit, and builds
 * one from a backslash-separated path. ParseLocation fills only Country through Room plus
 * Description, leaving the other names and all IDs unset.
 */
using System;

namespace SolvoFen
{
    public class LocationBase
    {
        public string Description { get; set; }
        public string Country { get; set; }
        public string City { get; set; }
        public string Building_School { get; set; }
        public string Floor { get; set; }
        public string Room { get; set; }
        public string RoomSubLocation { get; set; }
        public string Cabinet_ServerRack { get; set; }
        public string Enclosure { get; set; }
        public string Bay_Unit { get; set; }
        public string Acronym { get; set; }
        public string Alias { get; set; }

        public Int32 Country_ID { get; set; }
        public Int32 City_ID { get; set; }
        public Int32 Building_School_ID { get; set; }
        public Int32 Floor_ID { get; set; }
        public Int32 Room_ID { get; set; }
        public Int32 RoomSubLocation_ID { get; set; }
        public Int32 Cabinet_ServerRack_ID { get; set; }
        public Int32 Enclosure_ID { get; set; }
        public Int32 Bay_Unit_ID { get; set; }

        /// <summary>
        /// Parts are assigned from the end, so "UK\London\HQ\2\201" gives Room 201, Floor 2,
        /// Building_School HQ, City London and Country UK. With fewer parts the higher levels stay
        /// null; with more than five, the leading extra parts are dropped, though Description keeps
        /// the whole input. Empty segments are removed before trimming, so a whitespace-only
        /// segment survives as an empty string. A null input throws at Split.
        /// </summary>
        public static LocationBase ParseLocation(string input)
        {
            string[] parts = input.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = parts[i].Trim();
            }
            var result = new LocationBase();
            int partsIndex = parts.Length - 1;

            if (partsIndex >= 0) result.Room = parts[partsIndex--];
            if (partsIndex >= 0) result.Floor = parts[partsIndex--];
            if (partsIndex >= 0) result.Building_School = parts[partsIndex--];
            if (partsIndex >= 0) result.City = parts[partsIndex--];
            if (partsIndex >= 0) result.Country = parts[partsIndex--];
            result.Description = input;

            return result;
        }
    }
}
