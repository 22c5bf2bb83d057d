/*
 * A price as a currency code plus amount, both checked through data-annotation validation
 * attributes.
 */
using System;
using System.ComponentModel.DataAnnotations;
namespace SimpleRest.WebTest.Entities
{
    public class Price
    {
        [Required(ErrorMessage = "Currency type is required for price.")]
        public string Currency { get; set; }

        /// <summary>
        /// Amounts from 0 through int.MaxValue pass validation; for example -1 fails.
        /// </summary>
        [Required(ErrorMessage = "Amount type for price is required.")]
        [Range(0, int.MaxValue, ErrorMessage = "The price amount must be greater than 0.")]
        public decimal Amount { get; set; }
    }
}
