/*
 * Plain data class for an organization or office that letters are exchanged with: its name, code,
 * department, contact person, phone and address.
 */
namespace QuadaRel.Correspondence.Models
{
    /// <summary>
    /// سازمان یا اداره طرف مکاتبه
    /// </summary>
    public class OrganizationContact
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string Department { get; set; }
        public string ContactPerson { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
    }
}
