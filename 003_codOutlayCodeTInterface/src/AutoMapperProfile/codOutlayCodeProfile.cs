using AutoMapper;

namespace codOutlayCodeT.Interface.AutoMapperProfile
{
    public class codOutlayCodeProfile : Profile
    {
        /// <summary>
        /// AutoMapper calls Configure when the profile is added; both directions go through the
        /// static Mapper, so each needs its own map.
        /// </summary>
        protected override void Configure()
        {
            Mapper.CreateMap<codOutlayCodeT.Domain.codOutlayCode, codOutlayCodeT.Domain.DTOs.codOutlayCodeDTO>();
            Mapper.CreateMap<codOutlayCodeT.Domain.DTOs.codOutlayCodeDTO, codOutlayCodeT.Domain.codOutlayCode>();
        }

    }
}
