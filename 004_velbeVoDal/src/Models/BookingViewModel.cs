using System;
using System.ComponentModel.DataAnnotations;

namespace velbeVo.Dal.Models
{
    public class BookingViewModel
    {
        /// <summary>
        /// The booking key is a plain int, while the linked codes are nullable and may be absent.
        /// </summary>
        public int bkID { get; set; }
        public int? bkEnCode { get; set; }
        public int? bkPrCode { get; set; }

        [Display(Name = "Arrival Time")]
        public string bkArrivalTime { get; set; }
        [Display(Name = "Airline ")]
        public string bkAirline { get; set; }
        [Display(Name = "FlightNo")]
        public string bkFlightNo { get; set; }

        /// <summary>
        /// Each Required card field fails validation when null or empty; no format or length is
        /// checked here.
        /// </summary>
        [Required]
        [Display(Name = "CardHolderName")]
        public string bkCardHolderName { get; set; }

        [Required]
        [Display(Name = "BillingAddress")]
        public string bkCardHolderBillingAddress { get; set; }

        [Required]
        [Display(Name = "CardNumber")]
        public string bkCardNo { get; set; }

        [Required]
        [Display(Name = "CardType")]
        public string bkCardType { get; set; }

        [Required]
        [Display(Name = "ExpiryDate")]
        public string bkExpiryDate { get; set; }

        [Required]
        [Display(Name = "SecurityCode")]
        public string bkSecurityCode { get; set; }



        //--------------------------------
        //Transfer specific info for bk
        //--------------------------------
        public string bkTrEmailAddress { get; set; }
        public string bkTrContactNumber { get; set; }
        public string bkTrFlightDetails { get; set; }
        public string bkTrArrivalTime { get; set; }
        public string bkTrAdditionalRequest { get; set; }
        //--------------------------------
        // ESignature details
        //--------------------------------
        [Required]
        [Display(Name = "HasAgreedEsig")]
        public string bkHasAgreedEsig { get; set; }
        public string bkAdditionalRequest { get; set; }
        public string bkOtherGuestDetails { get; set; }
        public DateTime? bkaggreedEsigDateTime { get; set; }
        //--------------------------------
        // ESignature details
        //--------------------------------
 

        //--------------------------------
        // Confirmation Text 
        //--------------------------------
        public bool bkTermsAndConditions { get; set; }
        public bool bkGdpr { get; set; }

        //Processing Documentation Charges
        public bool pdRentalCharge { get; set; }
        public bool pdPetDepositCharge { get; set; }
        public bool pdParkingCharge { get; set; }
        public bool pdSecurityDepositsCharge { get; set; }

        //--------------------------------
        // Confirmation Text 
        //--------------------------------


    }

}
