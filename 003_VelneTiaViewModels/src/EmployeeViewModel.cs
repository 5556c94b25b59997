/*
 * Defines an employee record and its creation payload. They match field for field, except that the
 * stored record also inherits the id, audit fields and Deleted flag from BaseViewModel. FireWarden
 * and FirstAider are independent plain flags.
 */
namespace VelneTia.ViewModels
{
    public class EmployeeViewModel : BaseViewModel
    {
        public string Forename { get; set; }
        public string Surname { get; set; }
        public string BarcodeIdentifier { get; set; }
        public bool FireWarden { get; set; }
        public bool FirstAider { get; set; }
        public string Cscs { get; set; }
    }

    public class NewEmployeeViewModel
    {
        public string Forename { get; set; }
        public string Surname { get; set; }
        public string BarcodeIdentifier { get; set; }
        public bool FireWarden { get; set; }
        public bool FirstAider { get; set; }
        public string Cscs { get; set; }
    }
}
