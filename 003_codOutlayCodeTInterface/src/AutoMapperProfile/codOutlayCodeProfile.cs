using AutoMapper;

namespace codOutlayCodeT.Interface.AutoMapperProfile
{
    public class codOutlayCodeProfile : Profile
    {
        /// <summary>
        /// AutoMapper runs this constructor when the profile is added; both directions go through the
        /// static Mapper, so each needs its own map.
        /// </summary>
        public codOutlayCodeProfile()
        {
            CreateMap<codOutlayCodeT.Domain.codOutlayCode, codOutlayCodeT.Domain.DTOs.codOutlayCodeDTO>();
            CreateMap<codOutlayCodeT.Domain.DTOs.codOutlayCodeDTO, codOutlayCodeT.Domain.codOutlayCode>();
        }

    }
}
