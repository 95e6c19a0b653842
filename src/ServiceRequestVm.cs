/*
 * Referral request data built on FHIR request enums, with status and intent preset so a new
 * instance reads as an active order.
 */
using Hl7.Fhir.Model;
using System;
using System.Collections.Generic;

namespace GALTATO.Fhir.Models
{
    public class ServiceRequestVm
    {
        /// <summary>
        /// Defaults to Guid.Empty until assigned.
        /// </summary>
        public Guid ReferalGuid { get; set; }

        public string ClientNumber { get; set; }

        public string Requestor { get; set; }

        public string Performer { get; set; }
        public List<Reason> ReferralReasons { get; set; }

        public RequestStatus Status { get; set; } = RequestStatus.Active;

        public RequestIntent Intent { get; set; } = RequestIntent.Order;

        /// <summary>
        /// Has no initializer, so it takes the enum's zero value unless set.
        /// </summary>
        public RequestPriority Priority { get; set; }

        public string Notes { get; set; }

        public DateTime Created { get; set; }
        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public string CreatedBy { get; set; }

        public string CategoryName { get; set; }

        public string CategoryCode { get; set; }
    }
}
