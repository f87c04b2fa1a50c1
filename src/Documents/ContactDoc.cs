/*
 * Plain set of contact strings (name, surname, company, phone, fax, email, two address lines, zip
 * code, city, country), settable freely and never checked.
 */
namespace Aquarel_plus.Documents
{
    public class ContactDoc
    {
        public string Name { get; set; }

        public string Surname { get; set; }


        public string Company { get; set; }
        public string Phone { get; set; }

        public string Fax { get; set; }

        public string Email { get; set; }

        public string Address1 { get; set; }

        public string Address2 { get; set; }

        public string ZipCode { get; set; }

        public string City { get; set; }

        public string Country { get; set; }

    }
}
