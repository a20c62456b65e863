/*
 * Carries the registration form: the drop-down lists it shows, the values it posts and the names
 * of uploaded documents. SaveApplicantMaster writes the posted values as one applicantmaster row
 * through clsGeneral.GetDataSet and reads back the id the database assigns. GetIp supplies the
 * caller's address for UserIp. The list properties are never written to the database.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using BusinessLayer;

namespace EntityLayer
{
    public class clsApplicantMaster
    {
        public IEnumerable<SelectListItem> DistrictIdList { get; set; }
        public IEnumerable<SelectListItem> SchemeIdList { get; set; }
        public IEnumerable<SelectListItem> SchemeCategoryIdList { get; set; }
        public IEnumerable<SelectListItem> BhkList { get; set; }
        public IEnumerable<SelectListItem> FloorList { get; set; }
        public IEnumerable<SelectListItem> StateIdList { get; set; }
        public IEnumerable<SelectListItem> ReservationIdList { get; set; }
        public IEnumerable<SelectListItem> HorizontalCategoryIdList { get; set; }
        public IEnumerable<SelectListItem> NomineeRelationIdList { get; set; }

        public int SchemeId { get; set; }
        /// <summary>
        /// Category, BHK and floor stay text until saving, where Convert.ToInt32 turns null into 0
        /// but throws on an empty or non-numeric value.
        /// </summary>
        public string SchemeCategoryId { get; set; }
        public string BHK { get; set; }
        public string Floor { get; set; }

        public string ApplicantName { get; set; }
        public string Gender { get; set; }
        public string FatherName { get; set; }
        public string MobileNo { get; set; }
        public string DateOfBirth { get; set; }
        public string PanNo { get; set; }
        public string MaritalStatus { get; set; }
        public string NomineeName { get; set; }
        public int NomineeRelationId { get; set; }
        public string ApplicantAddress { get; set; }
        public int StateId { get; set; }
        public int DistrictId { get; set; }
        public string PinCode { get; set; }
        public string BankName { get; set; }
        public string AccountHolderName { get; set; }
        public string AccountNo { get; set; }
        public string IfscCode { get; set; }
        public string PaymentType { get; set; }
        public int ReservationId { get; set; }
        public int HorizontalCategoryId { get; set; }
        public string RegistrationAmt { get; set; }

        /// <summary>
        /// These hold the stored file names, which GetDataForBookingDoc later prefixes with the
        /// applicant id and a letter code.
        /// </summary>
        public string PhotoPath { get; set; }
        public string PanCardPath { get; set; }
        public string ReservationCertificate { get; set; }
        public string FreedomFighterCertificate { get; set; }
        public string Horizontalcertificate { get; set; }

        public string ApplicantType { get; set; }
        public string CreatedBy { get; set; }
        public string UserIp { get; set; }

        public string GetIp()
        {
            // Needs a live HTTP request; outside one, HttpContext.Current is null and this line
            // throws.
            return HttpContext.Current.Request.UserHostAddress;
        }

        /// <summary>Stores the applicant and returns the new ApplicantId.</summary>
        public int SaveApplicantMaster(int action)
        {
            // This array must match the column list below item for item: the first value becomes
            // @p0 for schemeid, and the 33rd, UserIp, becomes @p32 for userip.
            object[] values = { SchemeId, Convert.ToInt32(SchemeCategoryId), Convert.ToInt32(BHK), Convert.ToInt32(Floor), ApplicantType,
                ApplicantName, Gender, FatherName, MobileNo, DateOfBirth, PanNo, MaritalStatus, NomineeName, NomineeRelationId,
                ApplicantAddress, StateId, DistrictId, PinCode, BankName, AccountHolderName, AccountNo, IfscCode, PaymentType,
                ReservationId, HorizontalCategoryId, RegistrationAmt, PhotoPath, PanCardPath, ReservationCertificate,
                FreedomFighterCertificate, Horizontalcertificate, CreatedBy, UserIp };
            // Builds the placeholders from the array length, so 33 values give @p0 through @p32
            // and the list stays in step when a value is added.
            string parameters = "@p0";
            for (int i = 1; i < values.Length; i++)
                parameters += ", @p" + i;
            // The returning clause gives one row with one cell, the new applicantid, which is
            // converted to int.
            return Convert.ToInt32(clsGeneral.GetDataSet(@"insert into applicantmaster (schemeid, schemecategoryid, bhk, floor, applicanttype,
                applicantname, gender, fathername, mobileno, dateofbirth, panno, maritalstatus, nomineename, nomineerelationid,
                applicantaddress, stateid, districtid, pincode, bankname, accountholdername, accountno, ifsccode, paymenttype,
                reservationid, horizontalcategoryid, registrationamt, photopath, pancardpath, reservationcertificate,
                freedomfightercertificate, horizontalcertificate, createdby, userip) values (" + parameters + ") returning applicantid", values).Tables[0].Rows[0][0]);
        }
    }
}
