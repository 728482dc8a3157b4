/*
 * Holds a place described as a backslash-separated path and builds one from such text, filling
 * only the name fields, starting from the end of the path.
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

        public int Country_ID { get; set; }

        public int City_ID { get; set; }

        public int Building_School_ID { get; set; }

        public int Floor_ID { get; set; }

        public int Room_ID { get; set; }

        public int RoomSubLocation_ID { get; set; }

        public int Cabinet_ServerRack_ID { get; set; }

        public int Enclosure_ID { get; set; }

        public int Bay_Unit_ID { get; set; }


        public static LocationBase ParseLocation(string input)
        {

            // Empty segments from doubled, leading or trailing backslashes are dropped before
            // trimming, so a segment of only spaces survives as an empty string.
            String[] hloc = input.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);


            for (int i = 0; i < hloc.Length; i++)
            {
                hloc[i] = hloc[i].Trim();
            }
            LocationBase location = new LocationBase();
            // Fills from the last segment backwards: "A\B\C\D\E" gives Country A, City B,
            // Building_School C, Floor D, Room E, while "C\D\E" leaves City and Country null.
            // Segments before the fifth from the end are ignored, and the ID fields stay 0.
            int zz = hloc.Length - 1;

            if (zz >= 0)
                location.Room = hloc[zz--];

            if (zz >= 0)
                location.Floor = hloc[zz--];

            if (zz >= 0)
                location.Building_School = hloc[zz--];

            if (zz >= 0)
                location.City = hloc[zz--];

            if (zz >= 0)
                location.Country = hloc[zz--];

            location.Description = input;
            return location;
        }
    }
}
