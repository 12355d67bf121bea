using System;

namespace codOutlayCodeT.Domain.DTOs
{
    /// <summary>
    /// The service's view of a codOutlayCode row, mapped member for member by codOutlayCodeProfile.
    /// </summary>
    public class codOutlayCodeDTO
    {
        public int codCodeVer { get; set; }
        public string oulOutlayCode { get; set; }
        public string oulOutlayName { get; set; }
        public int? oulLevel { get; set; }
        public int? oulLevelEnd { get; set; }
        public string oulAccKind { get; set; }
        public string oulCodeKind { get; set; }
        public string oulCodeFinal { get; set; }
        public string oulMapMainCode { get; set; }
        public string oulMapPlanCode { get; set; }
        public string oulMapWorkCode { get; set; }
        public string oulCheckNo { get; set; }
        public string oulAliasNo { get; set; }
        public string oulAliasName { get; set; }
        public DateTime? oulCreateDate { get; set; }
        public string oulStopFlag { get; set; }
        public DateTime? oulStopDate { get; set; }
        public int? oulChildCnt { get; set; }
        public string oulAbateKind { get; set; }
        public string oulCategory { get; set; }
    }
}
