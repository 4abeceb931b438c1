/*
 * Turns a NewEnquiryJsonEntity into a NewEnquiryDto and posts it. PostEnquiry first builds the DTO
 * with ConvertReportEntityToDto, then awaits ApiWrapper.PostEntityToApi with the relative
 * NewEnquirySubmissionUrl. The post therefore starts only after the copy is complete, and any
 * exception from the call reaches the caller awaiting PostEnquiry.
 */
using velbeVo.Entities;
using System.Threading.Tasks;

namespace velbeVo.Entities
{
    public class EnquirySubmission
    {
        public const string VelbeVoWebUrl = "http://uat.example/#/";
        public const string NewEnquirySubmissionUrl = "NewEnquirySubmission/CreateNewEnquiry";

        /// <summary>
        /// A null argument throws NullReferenceException inside the conversion, before any request
        /// is made.
        /// </summary>
        public async Task PostEnquiry(NewEnquiryJsonEntity enquiryDetailsEntity)
        {
            NewEnquiryDto enquiryDetailsDto = ConvertReportEntityToDto(enquiryDetailsEntity);
            await ApiWrapper.PostEntityToApi(NewEnquirySubmissionUrl, enquiryDetailsDto);
        }

        private NewEnquiryDto ConvertReportEntityToDto(NewEnquiryJsonEntity enquiryDetailsEntity)
        {
            // Copies all 28 properties by name, with no checks and no defaults. propertyIds is
            // passed as the same List instance, so later changes to the entity's list also show in
            // the DTO. A property added to both classes but left out of this initializer stays at
            // its default in the posted DTO.
            NewEnquiryDto enquiryDetailsDto = new NewEnquiryDto
            {
                source = enquiryDetailsEntity.source,
                realname = enquiryDetailsEntity.realname,
                author = enquiryDetailsEntity.author,
                titl = enquiryDetailsEntity.titl,
                fname = enquiryDetailsEntity.fname,
                lname = enquiryDetailsEntity.lname,
                emad = enquiryDetailsEntity.emad,
                tel1 = enquiryDetailsEntity.tel1,
                town = enquiryDetailsEntity.town,
                country = enquiryDetailsEntity.country,
                arrd = enquiryDetailsEntity.arrd,
                depd = enquiryDetailsEntity.depd,
                nights = enquiryDetailsEntity.nights,
                adult = enquiryDetailsEntity.adult,
                pax = enquiryDetailsEntity.pax,
                comments = enquiryDetailsEntity.comments,
                apartment = enquiryDetailsEntity.apartment,
                apdetail = enquiryDetailsEntity.apdetail,
                propref = enquiryDetailsEntity.propref,
                propname = enquiryDetailsEntity.propname,
                PreferredMethodOfContact = enquiryDetailsEntity.PreferredMethodOfContact,
                reason = enquiryDetailsEntity.reason,
                company = enquiryDetailsEntity.company,
                budget = enquiryDetailsEntity.budget,
                child = enquiryDetailsEntity.child,
                propertyIds = enquiryDetailsEntity.propertyIds,
                fromtas = enquiryDetailsEntity.fromtas,
                IsAutomatedEnquiry = enquiryDetailsEntity.IsAutomatedEnquiry
            };
            return enquiryDetailsDto;
        }
    }
}
