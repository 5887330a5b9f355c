using System;
using System.Threading;
using EFR_Lib;
using VeteransAffairs.Registries.BusinessManager;

// Run after ./start.sh example/data, from the repository root: mono build/example/Example.exe
class Program
{
    static void Main()
    {
        // The host signs the user in and sets the principal; the managers read it from the thread.
        const string userId = @"VA\clerk";
        Thread.CurrentPrincipal = new UserAccountManager(userId, "EFR");

        Console.WriteLine("New referrals awaiting triage:");
        foreach (var referral in new ReferralManager().SelectByStatus(null, 4, null, 10, 0))
            Console.WriteLine($"  {referral.ReferralId}  {referral.PatientName,-28} {referral.ReferralDate}  {referral.InstitutionName}");

        Console.WriteLine("EFR patients, with image indicators:");
        var imaging = new PatientImagingManager();
        foreach (var patient in new EFRPatientManager().SelectBySearchCriteria("", "", "", "", null, 0, 10, true, userId))
            Console.WriteLine($"  {patient.PATIENT_ID}  {patient.FullName,-28} {patient.PATIENT_ICN}  {imaging.CheckForImagesToolTip(patient.PATIENT_ICN)}");

        Console.WriteLine("Contact log:");
        foreach (var contact in new ContactLogManager().SelectAll(null, null, 0, 10))
            Console.WriteLine($"  {contact.ReferralId}  {contact.PatientName,-28} {contact.NumberOfContacts} contact(s), last {contact.LastContactDate:d}");
    }
}
