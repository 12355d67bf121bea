using codOutlayCodeT.Domain;
using AutoMapper;
using Core;
using codOutlayCodeT.Domain.DTOs;


namespace codOutlayCodeT.Interface.AutoMapperProfile
{
    using AutoMapper;

    /// <summary>
    /// AutoMapper profile registering both mapping directions between codOutlayCode and
    /// codOutlayCodeDTO.
    /// </summary>
    public class codOutlayCodeProfile : Profile
    {
        /// <summary>
        /// AutoMapper runs this constructor when the profile is added; both directions go through the
        /// static Mapper, so each needs its own map.
        /// </summary>
        public codOutlayCodeProfile()
        {
            CreateMap<codOutlayCode, codOutlayCodeDTO>();
            // The reverse map is declared separately, since CreateMap only configures one
            // direction.
            CreateMap<codOutlayCodeDTO, codOutlayCode>();

        }
    }
}
