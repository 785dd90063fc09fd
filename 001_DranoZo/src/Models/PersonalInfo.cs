/*
 * A driver's personal details with a nullable birth date. Four flags mark which groups can be
 * edited: birth date, SSN last four, address and legal name.
 */
using System;
namespace DranoZo.Models
{
    public class PersonalInfo
    {
        /// <summary>
        /// The nullable type lets an unknown birth date be represented as null.
        /// </summary>
        public DateTime? DateOfBirth { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string SSNLast4 { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }

        public bool IsDateOfBirthEdittable { get; set; }
        public bool IsSSNLast4Edittable { get; set; }
        public bool IsAddressEdittable { get; set; }
        public bool IsLegalNameEdittable { get; set; }
    }
}
