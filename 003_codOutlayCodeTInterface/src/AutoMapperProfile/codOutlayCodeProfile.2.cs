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
        protected override void Configure()
        {
            Mapper.CreateMap<codOutlayCode, codOutlayCodeDTO>();
            // The reverse map is declared separately, since CreateMap only configures one
            // direction.
            Mapper.CreateMap<codOutlayCodeDTO, codOutlayCode>();

        }
    }
}
