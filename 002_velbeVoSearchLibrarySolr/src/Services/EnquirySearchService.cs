namespace velbeVo.SearchLibrary.Solr.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using velbeVo.Common;
    using Entities;
    using CommonServiceLocator;
    using SolrNet;
    using SolrNet.Commands.Parameters;

    /// <summary>
    /// Builds and runs enquiry searches against the Solr index, holding one ISolrOperations
    /// instance for its lifetime.
    /// </summary>
    public class EnquirySearchService
    {
        private readonly ISolrOperations<EnquirySolrEntity> _solr;

        public EnquirySearchService()
        {
            // The Solr connection is resolved once at construction. The ISolrOperations
            // registration must exist before the first instance is created.
            _solr = ServiceLocator.Current.GetInstance<ISolrOperations<EnquirySolrEntity>>();
        }

        /// <summary>
        /// Turns each supplied criterion into a Solr clause, ANDs them all together and returns one
        /// page of enquiries with the total match count. Criteria that are null, blank or zero add
        /// no clause, except enECDeadReasonCode, where zero filters.
        /// </summary>
        public EnquirySearchResultsEntity SearchAndGetResults(EnquirySearchInputEntity enquirySearchInputEntity)
        {
            var enquiriesSearchResults = new EnquirySearchResultsEntity();
            var solrQueryList = new List<AbstractSolrQuery>();

            // A digit-only SearchText is treated as an enquiry code rather than free text. An
            // empty string also passes All(char.IsDigit), which is why the whitespace check below
            // is still needed. Whitespace-only text fails the digit test and is dropped by the
            // same check in the else branch.
            if (enquirySearchInputEntity.SearchText != null && enquirySearchInputEntity.SearchText.All(char.IsDigit))
            {
                if (!string.IsNullOrWhiteSpace(enquirySearchInputEntity.SearchText))
                {
                    // A code made only of zeros, such as "0" or "000", adds no clause at all. That
                    // search then falls through to the other filters, or to match-all if nothing
                    // else is set.
                    if (enquirySearchInputEntity.SearchText.Any(c => c != '0'))
                    {
                        var solrQuery = new SolrQueryByField("enquiry_enCode", enquirySearchInputEntity.SearchText) { Quoted = true };

                        solrQueryList.Add(solrQuery);
                    }
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(enquirySearchInputEntity.SearchText))
                {
                    // Free text is split on single spaces and empty tokens are dropped, so "john
                    // london" gives two tokens. Each token builds its own OR group. Because every
                    // clause in solrQueryList is ANDed at the end, each word must match at least
                    // one of the fields.
                    foreach (var searchText in enquirySearchInputEntity.SearchText.Split(' ').Where(x => !string.IsNullOrWhiteSpace(x))
                                                                                   .Select(EscapeQueryValue)
                                                                                   .ToList())
                    {
                        // Every token is matched two ways across the same eleven fields: a fuzzy
                        // term with 0.7 similarity and a *token* substring wildcard. That makes 22
                        // OR'd clauses per word. The token is escaped before Fuzzy and
                        // RegularExpression append their operators, so only the added ~ and * act
                        // as syntax. Quoted stays false so those operators are not turned into
                        // literal text.
                        var solrQuery = new SolrQueryByField("enquiry_enCDFirstName", Fuzzy(searchText, 0.7)) { Quoted = false }
                                     || new SolrQueryByField("enquiry_enCDLastName", Fuzzy(searchText, 0.7)) { Quoted = false }
                                     || new SolrQueryByField("enquiry_enPrimaryContactName", Fuzzy(searchText, 0.7)) { Quoted = false }
                                     || new SolrQueryByField("enquiry_clComapanyName", Fuzzy(searchText, 0.7)) { Quoted = false }
                                     || new SolrQueryByField("enquiry_enEDCityName", Fuzzy(searchText, 0.7)) { Quoted = false }
                                     || new SolrQueryByField("enquiry_clEmailAddress", Fuzzy(searchText, 0.7)) { Quoted = false }
                                     || new SolrQueryByField("enquiry_enCDCompanyName", Fuzzy(searchText, 0.7)) { Quoted = false }
                                     || new SolrQueryByField("enquiry_enEDSourceDescription", Fuzzy(searchText, 0.7)) { Quoted = false }
                                     || new SolrQueryByField("enquiry_usCode", Fuzzy(searchText, 0.7)) { Quoted = false }
                                     || new SolrQueryByField("enquiry_usFirstName", Fuzzy(searchText, 0.7)) { Quoted = false }
                                     || new SolrQueryByField("enquiry_usLastName", Fuzzy(searchText, 0.7)) { Quoted = false }


                                     || new SolrQueryByField("enquiry_enCDFirstName", RegularExpression(searchText)) { Quoted = false }
                                     || new SolrQueryByField("enquiry_enCDLastName", RegularExpression(searchText)) { Quoted = false }
                                     || new SolrQueryByField("enquiry_enPrimaryContactName", RegularExpression(searchText)) { Quoted = false }
                                     || new SolrQueryByField("enquiry_clComapanyName", RegularExpression(searchText)) { Quoted = false }
                                     || new SolrQueryByField("enquiry_enEDCityName", RegularExpression(searchText)) { Quoted = false }
                                     || new SolrQueryByField("enquiry_clEmailAddress", RegularExpression(searchText)) { Quoted = false }
                                     || new SolrQueryByField("enquiry_enCDCompanyName", RegularExpression(searchText)) { Quoted = false }
                                     || new SolrQueryByField("enquiry_enEDSourceDescription", RegularExpression(searchText)) { Quoted = false }
                                     || new SolrQueryByField("enquiry_usCode", RegularExpression(searchText)) { Quoted = false }
                                     || new SolrQueryByField("enquiry_usFirstName", RegularExpression(searchText)) { Quoted = false }
                                     || new SolrQueryByField("enquiry_usLastName", RegularExpression(searchText)) { Quoted = false };

                        solrQueryList.Add(solrQuery);
                    }
                }
            }


            // The input entity's ToString output is written to the info log before any filters are
            // read.
            LoggingManager.Info($"GetEnquiriesDashboard {enquirySearchInputEntity}");

            // A nullable int compared with 0 is true when it is null, so the inner null check is
            // still needed before ToString.
            if (enquirySearchInputEntity.enCode != 0)
            {
                if (enquirySearchInputEntity.enCode != null)
                {
                    var enCode = new SolrQueryByField("enquiry_enCode", enquirySearchInputEntity.enCode.ToString()) { Quoted = false };
                    solrQueryList.Add(enCode);
                }
            }


            if (!string.IsNullOrWhiteSpace(enquirySearchInputEntity.enEDSpecialInterest))
            {
                // "All Users" is a marker meaning the field has any value, and it is replaced by
                // the open range "[* TO *]". This overwrites the caller's input entity, so a
                // caller that reuses the object later sees "[* TO *]" instead of "All Users".
                if (enquirySearchInputEntity.enEDSpecialInterest == "All Users")
                {
                    enquirySearchInputEntity.enEDSpecialInterest = "[* TO *]";
                    var enSpecialInterest = new SolrQueryByField("enquiry_enEDSpecialInterest",
                        enquirySearchInputEntity.enEDSpecialInterest) { Quoted = false };
                    solrQueryList.Add(enSpecialInterest);
                }
                else
                {

                    var enSpecialInterest = new SolrQueryByField("enquiry_enEDSpecialInterest", EscapeQueryValue(enquirySearchInputEntity.enEDSpecialInterest)) { Quoted = false };
                    solrQueryList.Add(enSpecialInterest);
                }


            }

            if (enquirySearchInputEntity.usFullName != null)
            {
                var allUsers = enquirySearchInputEntity.usFullName.Split(',').ToList();
                AbstractSolrQuery usSolrQuery = null;

                // Marker detection uses Contains (a substring test), while the list built below
                // drops only entries exactly equal to "All Users" or "No User". An entry such as "
                // No User" with a leading space therefore counts as a marker and is also passed on
                // as a user name.
                if (allUsers.FirstOrDefault(x => x.Contains("No User")) != null)
                {
                    if (allUsers.FirstOrDefault(x => x.Contains("All Users")) != null)
                    {
                        var fullName = "[* TO *]";
                        usSolrQuery = (new SolrQueryByField("enquiry_enEDUserAssigned", fullName) { Quoted = false }).Not();

                    }

                    if (allUsers.FirstOrDefault(x => x.Contains("No User")) != null)
                    {
                        var fullName = "[* TO *]";
                        var solrQuery = new SolrQueryByField("enquiry_enEDUserAssigned", fullName) { Quoted = false };
                        if (usSolrQuery != null)
                        {
                            usSolrQuery = usSolrQuery && solrQuery;
                        }
                        else
                        {
                            usSolrQuery = solrQuery;
                        }

                    }

                    var users = new List<string>();
                    foreach (var user in allUsers)
                    {
                        if (user != "All Users" && user != "No User")
                        {
                            users.Add(user);
                        }
                    }

                    if (users.Count > 0)
                    {
                        if (usSolrQuery != null)
                        {
                            usSolrQuery = usSolrQuery && new SolrQueryInList("enquiry_enEDUserAssigned", users)
                                                      .Not();
                        }
                        else
                        {
                            usSolrQuery = new SolrQueryInList("enquiry_enEDUserAssigned", users);
                        }
                    }

                    // The combined user clause is added negated.
                    solrQueryList.Add(usSolrQuery.Not());


                }
                else
                {


                    // Without "No User", "All Users" matches any enquiry whose assigned-user field
                    // has a value. Named users are then OR'd onto that.
                    if (allUsers.FirstOrDefault(x => x.Contains("All Users")) != null)
                    {
                        var fullName = "[* TO *]";
                        usSolrQuery = new SolrQueryByField("enquiry_enEDUserAssigned", fullName) { Quoted = false };

                    }


                    var users = new List<string>();

                    foreach (var user in allUsers)
                    {
                        if (user != "All Users" && user != "No User")
                        {
                            users.Add(user);
                        }
                    }

                    if (users.Count > 0)
                    {
                        if (usSolrQuery != null)
                        {
                            usSolrQuery = usSolrQuery || new SolrQueryInList("enquiry_enEDUserAssigned", users);
                        }
                        else
                        {
                            usSolrQuery = new SolrQueryInList("enquiry_enEDUserAssigned", users);
                        }
                    }

                    solrQueryList.Add(usSolrQuery);
                }
            }

            if (enquirySearchInputEntity.enEDCountryCode != 0)
            {
                if (enquirySearchInputEntity.enEDCountryCode != null)
                {
                    var enCountryCode = new SolrQueryByField("enquiry_enEDCountryCode",
                        enquirySearchInputEntity.enEDCountryCode.ToString()) { Quoted = false };
                    solrQueryList.Add(enCountryCode);
                }
            }

            if (!string.IsNullOrWhiteSpace(enquirySearchInputEntity.enEDCityName))
            {
                // Quoted sends the whole value as one phrase, so spaces in a city name do not
                // split it into separate terms.
                var enCiDescription = new SolrQueryByField("enquiry_enEDCityName", enquirySearchInputEntity.enEDCityName) { Quoted = true };
                solrQueryList.Add(enCiDescription);
            }

            if (!string.IsNullOrWhiteSpace(enquirySearchInputEntity.correctedCiDescription))
            {
                var enCiDescription = new SolrQueryByField("enquiry_enEDCorrectedCity", enquirySearchInputEntity.correctedCiDescription) { Quoted = true };
                solrQueryList.Add(enCiDescription);
            }

            if (!string.IsNullOrWhiteSpace(enquirySearchInputEntity.enECAvailabilityReason))
            {
                // "Please Select" is the empty choice and adds no clause.
                if (enquirySearchInputEntity.enECAvailabilityReason != "Please Select")
                {
                    var enDeclineReason = new SolrQueryByField("enquiry_turnDownReasons", enquirySearchInputEntity.enECAvailabilityReason) { Quoted = true };
                    solrQueryList.Add(enDeclineReason);
                }
            }

            // Zero and null are both treated as unset. With 3 and 7 the clause is "[3 TO 7]". With
            // only 3 it is "[3 TO *]", and with only 7 it is "[1 TO 7]", so the lower bound of 1
            // leaves out enquiries with zero nights.
            if (enquirySearchInputEntity.enEDNightsTo != 0 && enquirySearchInputEntity.enEDNightsTo != null
                && enquirySearchInputEntity.enEDNights != 0 && enquirySearchInputEntity.enEDNights != null)
            {
                var enNightsAway = new SolrQueryByField("enquiry_enEDNights",
                    "[" + enquirySearchInputEntity.enEDNights + " TO " + enquirySearchInputEntity.enEDNightsTo + "]") { Quoted = false };
                solrQueryList.Add(enNightsAway);
            }
            else if (enquirySearchInputEntity.enEDNights != 0 && enquirySearchInputEntity.enEDNights != null)
            {
                var enNightsAway = new SolrQueryByField("enquiry_enEDNights", "[" + enquirySearchInputEntity.enEDNights + " TO *]") { Quoted = false };
                solrQueryList.Add(enNightsAway);
            }
            else if (enquirySearchInputEntity.enEDNightsTo != 0 && enquirySearchInputEntity.enEDNightsTo != null)
            {
                var enNightsAway = new SolrQueryByField("enquiry_enEDNights", "[1 TO " + enquirySearchInputEntity.enEDNightsTo + "]") { Quoted = false };
                solrQueryList.Add(enNightsAway);
            }

            if (!string.IsNullOrWhiteSpace(enquirySearchInputEntity.enCDCompanyName))
            {
                // Names are split on commas without trimming. "A, B" yields "A" and " B", and the
                // second keeps its leading space. Any single name match is enough.
                var companyNameList = enquirySearchInputEntity.enCDCompanyName.Split(',');

                var enCompanyName = new SolrQueryInList("enquiry_clComapanyName", companyNameList);

                solrQueryList.Add(enCompanyName);
            }

            if (!string.IsNullOrWhiteSpace(enquirySearchInputEntity.enClientName))
            {
                var clientName = EscapeQueryValue(enquirySearchInputEntity.enClientName);
                // The client name is escaped and matched against title, first name or last name.
                // One match is enough.
                AbstractSolrQuery clientSolrQuery = new SolrQueryByField("enquiry_enCDTitle", clientName) { Quoted = false } ||
                                                 new SolrQueryByField("enquiry_enCDFirstName", clientName) { Quoted = false };
                var enCDLastName = new SolrQueryByField("enquiry_enCDLastName", clientName) { Quoted = false };
                clientSolrQuery = clientSolrQuery || enCDLastName;
                solrQueryList.Add(clientSolrQuery);
            }

            if (!string.IsNullOrWhiteSpace(enquirySearchInputEntity.enCDClientGroupDescription))
            {
                var clientGroupDescription = enquirySearchInputEntity.enCDClientGroupDescription.Split(',');

                var enCDClientGroupDescription = new SolrQueryInList("enquiry_clClientGroupDescription", clientGroupDescription);

                solrQueryList.Add(enCDClientGroupDescription);
            }

            if (!string.IsNullOrWhiteSpace(enquirySearchInputEntity.enBuddy))
            {
                var enBuddy = new SolrQueryByField("enquiry_enEDUserAssigned", enquirySearchInputEntity.enBuddy)
                { Quoted = true };

                solrQueryList.Add(enBuddy);
            }

            // Only positive budget category codes filter. Zero, negative values and null add
            // nothing.
            if (enquirySearchInputEntity.enEDBudgetCategoryCode > 0)
            {
                if (enquirySearchInputEntity.enEDBudgetCategoryCode != null)
                {
                    var enBudgetCategoryCode =
                        new SolrQueryByField("enquiry_enEDBudgetCategoryCode",
                            enquirySearchInputEntity.enEDBudgetCategoryCode.ToString()) { Quoted = false };

                    solrQueryList.Add(enBudgetCategoryCode);
                }
            }


            // Unlike the other numeric codes, zero counts as a real dead-reason code here. A null
            // code already fails the >= comparison, so the inner check never rejects anything.
            if (enquirySearchInputEntity.enECDeadReasonCode >= 0)
            {
                if (enquirySearchInputEntity.enECDeadReasonCode != null)
                {

                    var enDeadReasonCode = new SolrQueryByField("enquiry_enECDeadReasonCode",
                        enquirySearchInputEntity.enECDeadReasonCode.ToString()) { Quoted = false };

                    solrQueryList.Add(enDeadReasonCode);
                }
            }


            if (!string.IsNullOrWhiteSpace(enquirySearchInputEntity.enFullName))
            {
                var enPrimaryContactName = new SolrQueryByField("enquiry_enPrimaryContactName", enquirySearchInputEntity.enFullName)
                { Quoted = true };

                solrQueryList.Add(enPrimaryContactName);
            }

            // source 

            if (!string.IsNullOrWhiteSpace(enquirySearchInputEntity.enEDSourceCode))
            {
                var enEDSourceCode = enquirySearchInputEntity.enEDSourceCode.Split(',');

                var enCDClientGroupDescription = new SolrQueryInList("enquiry_enEDSourceDescription", enEDSourceCode);

                solrQueryList.Add(enCDClientGroupDescription);
            }

            // Only true adds a filter. False and null leave the field unfiltered, and
            // bool.ToString sends "True".
            if (enquirySearchInputEntity.enEDSourceStatus == true)
            {
                var enEDSourceCode = new SolrQueryByField("enquiry_enSourceReadOnly", enquirySearchInputEntity.enEDSourceStatus.ToString())
                { Quoted = false };

                solrQueryList.Add(enEDSourceCode);
            }

            if (!string.IsNullOrWhiteSpace(enquirySearchInputEntity.enEDRMC))
            {
                var enEDRMC = new SolrQueryByField("enquiry_enEDRMC", EscapeQueryValue(enquirySearchInputEntity.enEDRMC))
                { Quoted = false };

                solrQueryList.Add(enEDRMC);
            }

            // IsNullOrEmpty is used rather than IsNullOrWhiteSpace, so a whitespace-only value
            // passes. It is sent as a single list entry.
            if (!string.IsNullOrEmpty(enquirySearchInputEntity.enEmployeeID))
            {
                var employeeIds = enquirySearchInputEntity.enEmployeeID.Split(',');

                var enEmployeeIds = new SolrQueryInList("enquiry_enTREmployeeID", employeeIds);

                solrQueryList.Add(enEmployeeIds);
            }

            if (!string.IsNullOrWhiteSpace(enquirySearchInputEntity.enManualStatus))
            {
                var enManualStatus = new SolrQueryByField("enquiry_enManualStatus", EscapeQueryValue(enquirySearchInputEntity.enManualStatus))
                {
                    Quoted = false
                };

                solrQueryList.Add(enManualStatus);
            }

            if (!string.IsNullOrWhiteSpace(enquirySearchInputEntity.propertyName))
            {
                // The value is escaped first and then wrapped for a substring match. "sea view"
                // becomes "*sea\ view*".
                var enRelatedPropertyName = new SolrQueryByField("enquiry_relatedPropertyNames",
                    RegularExpression(EscapeQueryValue(enquirySearchInputEntity.propertyName))) { Quoted = false };

                solrQueryList.Add(enRelatedPropertyName);
            }

            if (!string.IsNullOrWhiteSpace(enquirySearchInputEntity.privateNotes))
            {
                var enRelatedPropertyPrivateNotes = new SolrQueryByField("enquiry_relatedPropertyPrivateNotes",
                    RegularExpression(EscapeQueryValue(enquirySearchInputEntity.privateNotes))) { Quoted = false };

                solrQueryList.Add(enRelatedPropertyPrivateNotes);
            }

            if (!string.IsNullOrWhiteSpace(enquirySearchInputEntity.enECLowestOfferedRate))
            {
                // The whole string is passed as the list argument here.
                var enECLowestOfferedRate = new SolrQueryInList("enquiry_enECLowestOfferedRate",
                    enquirySearchInputEntity.enECLowestOfferedRate);

                solrQueryList.Add(enECLowestOfferedRate);
            }

            if (!string.IsNullOrWhiteSpace(enquirySearchInputEntity.enECHighestOfferedRate))
            {
                var enECHighestOfferedRate = new SolrQueryInList("enquiry_enECHighestOfferedRate",
                    enquirySearchInputEntity.enECHighestOfferedRate);

                solrQueryList.Add(enECHighestOfferedRate);
            }

            if (enquirySearchInputEntity.enECOfferedCurrency != 0)
            {
                if (enquirySearchInputEntity.enECOfferedCurrency != null)
                {
                    var enECOfferedCurrency = new SolrQueryByField("enquiry_enECOfferedCurrency",
                        enquirySearchInputEntity.enECOfferedCurrency.ToString()) { Quoted = false };

                    solrQueryList.Add(enECOfferedCurrency);
                }
            }

            // The block runs only if at least one status flag is set. Each flag adds its enEnquiry
            // progress value (10, 20, 30, 70, 40, 80), and all are OR'd. The order of the checks
            // does not change the result, and the combined clause is ANDed with the other filters.
            if (enquirySearchInputEntity.enNewStatus || enquirySearchInputEntity.enAssignedStatus
                                                     || enquirySearchInputEntity.enActionRequiredStatus
                                                     || enquirySearchInputEntity.enActionedStatus ||
                                                     enquirySearchInputEntity.enClosedStatus ||
                                                     enquirySearchInputEntity.enPossibleDuplicatesStatus)
            {
                AbstractSolrQuery solrQuery = null;

                if (enquirySearchInputEntity.enNewStatus)
                {
                    var enStatus = new SolrQueryByField("enquiry_enProgress", "10") { Quoted = false };
                    solrQuery = enStatus;
                }

                if (enquirySearchInputEntity.enAssignedStatus)
                {
                    var enStatus = new SolrQueryByField("enquiry_enProgress", "20") { Quoted = false };

                    if (solrQuery != null)
                    {
                        solrQuery = solrQuery || enStatus;
                    }
                    else
                    {
                        solrQuery = enStatus;
                    }
                }

                if (enquirySearchInputEntity.enActionedStatus)
                {
                    var enStatus = new SolrQueryByField("enquiry_enProgress", "30") { Quoted = false };

                    if (solrQuery != null)
                    {
                        solrQuery = solrQuery || enStatus;
                    }
                    else
                    {
                        solrQuery = enStatus;
                    }
                }

                if (enquirySearchInputEntity.enActionRequiredStatus)
                {
                    var enStatus = new SolrQueryByField("enquiry_enProgress", "70") { Quoted = false };

                    if (solrQuery != null)
                    {
                        solrQuery = solrQuery || enStatus;
                    }
                    else
                    {
                        solrQuery = enStatus;
                    }
                }

                if (enquirySearchInputEntity.enClosedStatus)
                {
                    var enStatus = new SolrQueryByField("enquiry_enProgress", "40") { Quoted = false };

                    if (solrQuery != null)
                    {
                        solrQuery = solrQuery || enStatus;
                    }
                    else
                    {
                        solrQuery = enStatus;
                    }
                }


                if (enquirySearchInputEntity.enPossibleDuplicatesStatus)
                {
                    var enStatus = new SolrQueryByField("enquiry_enProgress", "80") { Quoted = false };

                    if (solrQuery != null)
                    {
                        solrQuery = solrQuery || enStatus;
                    }
                    else
                    {
                        solrQuery = enStatus;
                    }
                }


                solrQueryList.Add(solrQuery);
            }

            if (enquirySearchInputEntity.enEDBudgetValue == "is" &&
                !string.IsNullOrWhiteSpace(enquirySearchInputEntity.enEDBudgetAmount))
            {
                // "is" matches the escaped amount exactly, as given, without parsing it as a
                // number.
                var enEDBudgetAmount = new SolrQueryByField("enquiry_enEDBudgetInGBP", EscapeQueryValue(enquirySearchInputEntity.enEDBudgetAmount))
                { Quoted = false };

                solrQueryList.Add(enEDBudgetAmount);
            }

            if (enquirySearchInputEntity.enEDBudgetValue == ">=" &&
                !string.IsNullOrWhiteSpace(enquirySearchInputEntity.enEDBudgetAmount))
            {
                // float.Parse throws on text that is not a number, which aborts the whole search.
                // For example "250" becomes the clause "[250 TO *]".
                var fromValue = float.Parse(enquirySearchInputEntity.enEDBudgetAmount);

                var enEDBudgetAmount = new SolrQueryByField("enquiry_enEDBudgetInGBP", "[" + fromValue + " TO *]") { Quoted = false };

                solrQueryList.Add(enEDBudgetAmount);
            }

            if (enquirySearchInputEntity.enEDBudgetValue == "<=" &&
                !string.IsNullOrWhiteSpace(enquirySearchInputEntity.enEDBudgetAmount))
            {
                var toValue = float.Parse(enquirySearchInputEntity.enEDBudgetAmount);

                var enEDBudgetAmount = new SolrQueryByField("enquiry_enEDBudgetInGBP", "[* TO " + toValue + "]") { Quoted = false };

                solrQueryList.Add(enEDBudgetAmount);
            }

            if (enquirySearchInputEntity.enEDBudgetValue == "between" &&
                !string.IsNullOrWhiteSpace(enquirySearchInputEntity.enEDBudgetAmountFrom)
                && !string.IsNullOrWhiteSpace(enquirySearchInputEntity.enEDBudgetAmountTo))
            {
                var fromValue = float.Parse(enquirySearchInputEntity.enEDBudgetAmountFrom);

                var toValue = float.Parse(enquirySearchInputEntity.enEDBudgetAmountTo);

                // The final true makes the range inclusive at both ends, so "between" 100 and 500
                // includes 100 and 500.
                var enEDBudgetAmount = new SolrQueryByRange<float?>("enquiry_enEDBudgetInGBP", fromValue, toValue, true);

                solrQueryList.Add(enEDBudgetAmount);
            }

            // The day count is read once and shared by every relative-date branch for arrival
            // below.
            var enArrivalDays = enquirySearchInputEntity.enArrivalDays;

            // The operator strings are compared for equality against distinct literals. At most
            // one arrival branch adds a clause, and an operator matching none of them leaves the
            // arrival date unfiltered.
            if (enquirySearchInputEntity.enArrivalValue == "is" &&
                !string.IsNullOrWhiteSpace(enquirySearchInputEntity.enArrivalDate))
            {
                // The same date is used as both inclusive bounds, so "is" matches that single day.
                var enEDDateOfArrival = new SolrQueryByRange<DateTime?>("enquiry_enEDDateOfArrival",
                    Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enArrivalDate), Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enArrivalDate));

                solrQueryList.Add(enEDDateOfArrival);
            }

            if (enquirySearchInputEntity.enArrivalValue == ">=" &&
                !string.IsNullOrWhiteSpace(enquirySearchInputEntity.enArrivalDate))
            {
                // The ">=" operator is not open-ended. Its upper bound is enEDDateOfArrivalTo, and
                // "<=" below takes its lower bound from enEDDateOfArrivalFrom.
                var enEDDateOfArrival = new SolrQueryByRange<DateTime?>("enquiry_enEDDateOfArrival", Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enArrivalDate), Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDateOfArrivalTo));

                solrQueryList.Add(enEDDateOfArrival);
            }


            if (enquirySearchInputEntity.enArrivalValue == "<=" &&
                !string.IsNullOrWhiteSpace(enquirySearchInputEntity.enArrivalDate))
            {
                var enEDDateOfArrival = new SolrQueryByRange<DateTime?>("enquiry_enEDDateOfArrival", Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDateOfArrivalFrom), Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enArrivalDate));

                solrQueryList.Add(enEDDateOfArrival);
            }

            if (enquirySearchInputEntity.enArrivalValue == "between" &&
                !string.IsNullOrWhiteSpace(enquirySearchInputEntity.enEDDateOfArrivalFrom)
                && !string.IsNullOrWhiteSpace(enquirySearchInputEntity.enEDDateOfArrivalTo))
            {
                var enEDDateOfArrival = new SolrQueryByRange<DateTime?>("enquiry_enEDDateOfArrival", Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDateOfArrivalFrom), Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDateOfArrivalTo));

                solrQueryList.Add(enEDDateOfArrival);
            }


            if (enquirySearchInputEntity.enArrivalValue == "less than days ago")
            {
                // A zero day count adds no clause, so the arrival date is left unfiltered for this
                // operator.
                if (enquirySearchInputEntity.enArrivalDays != 0)
                {
                    var days = System.DateTime.Now.AddDays(-Convert.ToInt32(enArrivalDays));

                    // Dates are formatted as dd-MM-yyyy before being parsed back, so the time of
                    // day from DateTime.Now is dropped. The range bounds fall on whole days. With
                    // enArrivalDays = 7 the range runs from seven days ago through today, both
                    // inclusive.
                    var enEDDateOfArrival = new SolrQueryByRange<DateTime?>("enquiry_enEDDateOfArrival", Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(System.DateTime.Now.ToString("dd-MM-yyyy")));

                    solrQueryList.Add(enEDDateOfArrival);
                }
            }

            if (enquirySearchInputEntity.enArrivalValue == "more than days ago")
            {
                if (enquirySearchInputEntity.enArrivalDays != 0)
                {
                    var days = System.DateTime.Now.AddDays(-Convert.ToInt32(enArrivalDays));

                    // Here the upper bound is N days ago and the lower bound comes from
                    // enEDDateOfArrivalFrom. So "more than days ago" covers the span from that
                    // start date up to N days back.
                    var enEDDateOfArrival = new SolrQueryByRange<DateTime?>("enquiry_enEDDateOfArrival", Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDateOfArrivalFrom), Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")));

                    solrQueryList.Add(enEDDateOfArrival);
                }
            }

            if (enquirySearchInputEntity.enArrivalValue == "in the past")
            {
                if (enquirySearchInputEntity.enArrivalDays != 0)
                {
                    var days = System.DateTime.Now.AddDays(-Convert.ToInt32(enArrivalDays));

                    // This produces the same range as "less than days ago": N days ago through
                    // today.
                    var enEDDateOfArrival = new SolrQueryByRange<DateTime?>("enquiry_enEDDateOfArrival", Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(System.DateTime.Now.ToString("dd-MM-yyyy")));

                    solrQueryList.Add(enEDDateOfArrival);
                }
            }

            if (enquirySearchInputEntity.enArrivalValue == "days ago")
            {
                if (enquirySearchInputEntity.enArrivalDays != 0)
                {
                    var days = System.DateTime.Now.AddDays(-Convert.ToInt32(enArrivalDays));

                    // Both bounds are the same day, so only enquiries arriving exactly N days ago
                    // match.
                    var enEDDateOfArrival = new SolrQueryByRange<DateTime?>("enquiry_enEDDateOfArrival", Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")));

                    solrQueryList.Add(enEDDateOfArrival);
                }
            }

            if (enquirySearchInputEntity.enArrivalValue == "today")
            {
                var enEDDateOfArrival = new SolrQueryByRange<DateTime?>("enquiry_enEDDateOfArrival", Common.Utilities.GetTheDateTimeParsed(System.DateTime.Now.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(System.DateTime.Now.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enEDDateOfArrival);
            }

            if (enquirySearchInputEntity.enArrivalValue == "yesterday")
            {
                var days = System.DateTime.Now.AddDays(-1);
                var enEDDateOfArrival = new SolrQueryByRange<DateTime?>("enquiry_enEDDateOfArrival", Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enEDDateOfArrival);
            }

            if (enquirySearchInputEntity.enArrivalValue == "this week")
            {
                var startDate = System.DateTime.Now;
                // Steps back one day at a time to the most recent Monday, which is today if today
                // is Monday. On Sunday it goes back six days, so the week runs Monday to Sunday.
                while (startDate.DayOfWeek != System.DayOfWeek.Monday)
                {
                    startDate = startDate.AddDays(-1);
                }

                DateTime weekStart = startDate;
                // Monday plus 6 days is the Sunday of the same week. Both bounds are inclusive.
                DateTime weekEnds = startDate.AddDays(6);

                var enEDDateOfArrival = new SolrQueryByRange<DateTime?>("enquiry_enEDDateOfArrival", Common.Utilities.GetTheDateTimeParsed(weekStart.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(weekEnds.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enEDDateOfArrival);
            }

            if (enquirySearchInputEntity.enArrivalValue == "last week")
            {
                // Starting seven days back and rewinding to Monday gives the Monday of the
                // previous calendar week, whatever today's weekday is. For example, on Wednesday
                // the 20th this starts from the 13th and rewinds to Monday the 11th.
                var startDate = System.DateTime.Now.AddDays(-7);

                while (startDate.DayOfWeek != System.DayOfWeek.Monday)
                {
                    startDate = startDate.AddDays(-1);
                }

                DateTime weekStart = startDate;
                DateTime weekEnds = startDate.AddDays(6);

                var enEDDateOfArrival = new SolrQueryByRange<DateTime?>("enquiry_enEDDateOfArrival", Common.Utilities.GetTheDateTimeParsed(weekStart.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(weekEnds.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enEDDateOfArrival);
            }

            if (enquirySearchInputEntity.enArrivalValue == "last 2 weeks")
            {
                var startDate = System.DateTime.Now.AddDays(-14);

                while (startDate.DayOfWeek != System.DayOfWeek.Monday)
                {
                    startDate = startDate.AddDays(-1);
                }

                DateTime weekStart = startDate;
                // Starting 14 days back and rewinding to Monday, then adding 13 days, covers two
                // whole Monday–Sunday weeks. They end on the Sunday before the current week. For
                // example, on Wednesday the 20th this gives Monday the 4th to Sunday the 17th.
                DateTime weekEnds = startDate.AddDays(13);


                var enEDDateOfArrival = new SolrQueryByRange<DateTime?>("enquiry_enEDDateOfArrival",
                    Common.Utilities.GetTheDateTimeParsed(weekStart.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(weekEnds.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enEDDateOfArrival);
            }

            if (enquirySearchInputEntity.enArrivalValue == "this month")
            {
                var startDate = System.DateTime.Now;
                // Subtracting Day - 1 days moves to the 1st of the month, for example the 17th
                // minus 16 days. The end is the 1st plus one month minus one day, so February ends
                // on the 28th or 29th automatically.
                var monthStartDate = startDate.AddDays(1 - startDate.Day);

                var monthEndDate = monthStartDate.AddMonths(1).AddDays(-1);


                var enEDDateOfArrival = new SolrQueryByRange<DateTime?>("enquiry_enEDDateOfArrival",
                    Common.Utilities.GetTheDateTimeParsed(monthStartDate.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(monthEndDate.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enEDDateOfArrival);
            }

            if (enquirySearchInputEntity.enArrivalValue == "last month")
            {
                var startDate = System.DateTime.Now;
                var reportingMonth = startDate.AddMonths(-1); // your desired month

                // AddMonths clamps the day to the target month's length. On 31 March,
                // AddMonths(-1) gives 28 or 29 February, and stepping back to the 1st still lands
                // in February. The last day is then the 1st plus one month minus one day, for
                // example 1 Feb → 1 Mar → 28 Feb.
                var monthStartDate = reportingMonth.AddDays(1 - reportingMonth.Day);
                var monthEndDate = monthStartDate.AddMonths(1).AddDays(-1);

                var enEDDateOfArrival = new SolrQueryByRange<DateTime?>("enquiry_enEDDateOfArrival",
                    Common.Utilities.GetTheDateTimeParsed(monthStartDate.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(monthEndDate.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enEDDateOfArrival);
            }

            if (enquirySearchInputEntity.enArrivalValue == "this year")
            {
                // Covers 1 January through 31 December of the current year, both inclusive.
                var year = System.DateTime.Now.Year;
                var yearStartDate = new DateTime(year, 1, 1);
                var yearEndDate = new DateTime(year, 12, 31);

                var enEDDateOfArrival = new SolrQueryByRange<DateTime?>("enquiry_enEDDateOfArrival", Common.Utilities.GetTheDateTimeParsed(yearStartDate.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(yearEndDate.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enEDDateOfArrival);
            }

            if (enquirySearchInputEntity.enArrivalValue == "any")
            {
                var enEDDateOfArrival = new SolrQueryByRange<DateTime?>("enquiry_enEDDateOfArrival",
                    Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDateOfArrivalFrom),
                    Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDateOfArrivalTo));

                solrQueryList.Add(enEDDateOfArrival);
            }


            var enDepartureDays = enquirySearchInputEntity.enDepartureDays;

            if (enquirySearchInputEntity.enDepartureValue == "is" &&
                !string.IsNullOrWhiteSpace(enquirySearchInputEntity.enDepartureDate))
            {
                var enEDDepartureDate = new SolrQueryByRange<DateTime?>("enquiry_enEDDepartureDate", Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enDepartureDate),
                    Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enDepartureDate));

                solrQueryList.Add(enEDDepartureDate);
            }

            if (enquirySearchInputEntity.enDepartureValue == ">=" &&
                !string.IsNullOrWhiteSpace(enquirySearchInputEntity.enDepartureDate))
            {
                var enEDDepartureDate = new SolrQueryByRange<DateTime?>("enquiry_enEDDepartureDate", Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enDepartureDate), Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDepartureDateTo));

                solrQueryList.Add(enEDDepartureDate);
            }


            if (enquirySearchInputEntity.enDepartureValue == "<=" &&
                !string.IsNullOrWhiteSpace(enquirySearchInputEntity.enDepartureDate))
            {
                var enEDDepartureDate = new SolrQueryByRange<DateTime?>("enquiry_enEDDepartureDate", Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDepartureDateFrom), Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enDepartureDate));

                solrQueryList.Add(enEDDepartureDate);
            }

            if (enquirySearchInputEntity.enDepartureValue == "between" &&
                !string.IsNullOrWhiteSpace(enquirySearchInputEntity.enEDDepartureDateFrom)
                && !string.IsNullOrWhiteSpace(enquirySearchInputEntity.enEDDepartureDateTo))
            {
                var enEDDepartureDate = new SolrQueryByRange<DateTime?>("enquiry_enEDDepartureDate", Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDepartureDateFrom),
                    Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDepartureDateTo));

                solrQueryList.Add(enEDDepartureDate);
            }

            if (enquirySearchInputEntity.enDepartureValue == "less than days ago")
            {
                if (enquirySearchInputEntity.enDepartureDays != 0)
                {
                    var days = System.DateTime.Now.AddDays(-Convert.ToInt32(enDepartureDays));

                    var enEDDepartureDate = new SolrQueryByRange<DateTime?>("enquiry_enEDDepartureDate", Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(System.DateTime.Now.ToString("dd-MM-yyyy")));

                    solrQueryList.Add(enEDDepartureDate);
                }
            }

            if (enquirySearchInputEntity.enDepartureValue == "more than days ago")
            {
                if (enquirySearchInputEntity.enDepartureDays != 0)
                {
                    var days = System.DateTime.Now.AddDays(-Convert.ToInt32(enDepartureDays));

                    var enEDDepartureDate = new SolrQueryByRange<DateTime?>("enquiry_enEDDepartureDate", Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDepartureDateFrom), Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")));

                    solrQueryList.Add(enEDDepartureDate);
                }
            }

            if (enquirySearchInputEntity.enDepartureValue == "in the past")
            {
                if (enquirySearchInputEntity.enDepartureDays != 0)
                {
                    var days = System.DateTime.Now.AddDays(-Convert.ToInt32(enDepartureDays));

                    var enEDDepartureDate = new SolrQueryByRange<DateTime?>("enquiry_enEDDepartureDate", Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(System.DateTime.Now.ToString("dd-MM-yyyy")));

                    solrQueryList.Add(enEDDepartureDate);
                }
            }

            if (enquirySearchInputEntity.enDepartureValue == "days ago")
            {
                if (enquirySearchInputEntity.enDepartureDays != 0)
                {
                    var days = System.DateTime.Now.AddDays(-Convert.ToInt32(enDepartureDays));

                    var enEDDepartureDate = new SolrQueryByRange<DateTime?>("enquiry_enEDDepartureDate", Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")));

                    solrQueryList.Add(enEDDepartureDate);
                }
            }

            if (enquirySearchInputEntity.enDepartureValue == "today")
            {
                var enEDDepartureDate = new SolrQueryByRange<DateTime?>("enquiry_enEDDepartureDate", Common.Utilities.GetTheDateTimeParsed(System.DateTime.Now.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(System.DateTime.Now.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enEDDepartureDate);
            }

            if (enquirySearchInputEntity.enDepartureValue == "yesterday")
            {
                var days = System.DateTime.Now.AddDays(-1);
                var enEDDepartureDate = new SolrQueryByRange<DateTime?>("enquiry_enEDDepartureDate", Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enEDDepartureDate);
            }

            if (enquirySearchInputEntity.enDepartureValue == "this week")
            {
                var startDate = System.DateTime.Now;
                while (startDate.DayOfWeek != System.DayOfWeek.Monday)
                {
                    startDate = startDate.AddDays(-1);
                }

                DateTime weekStart = startDate;
                DateTime weekEnds = startDate.AddDays(6);

                var enEDDepartureDate = new SolrQueryByRange<DateTime?>("enquiry_enEDDepartureDate", Common.Utilities.GetTheDateTimeParsed(weekStart.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(weekEnds.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enEDDepartureDate);
            }

            if (enquirySearchInputEntity.enDepartureValue == "last week")
            {
                var startDate = System.DateTime.Now.AddDays(-7);

                while (startDate.DayOfWeek != System.DayOfWeek.Monday)
                {
                    startDate = startDate.AddDays(-1);
                }

                DateTime weekStart = startDate;
                DateTime weekEnds = startDate.AddDays(6);

                var enEDDepartureDate = new SolrQueryByRange<DateTime?>("enquiry_enEDDepartureDate", Common.Utilities.GetTheDateTimeParsed(weekStart.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(weekEnds.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enEDDepartureDate);
            }

            if (enquirySearchInputEntity.enDepartureValue == "last 2 weeks")
            {
                var startDate = System.DateTime.Now.AddDays(-14);

                while (startDate.DayOfWeek != System.DayOfWeek.Monday)
                {
                    startDate = startDate.AddDays(-1);
                }

                DateTime weekStart = startDate;
                DateTime weekEnds = startDate.AddDays(13);


                var enEDDepartureDate = new SolrQueryByRange<DateTime?>("enquiry_enEDDepartureDate",
                    Common.Utilities.GetTheDateTimeParsed(weekStart.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(weekEnds.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enEDDepartureDate);
            }

            if (enquirySearchInputEntity.enDepartureValue == "this month")
            {
                var startDate = System.DateTime.Now;
                var monthStartDate = startDate.AddDays(1 - startDate.Day);

                var monthEndDate = monthStartDate.AddMonths(1).AddDays(-1);

                var enEDDepartureDate = new SolrQueryByRange<DateTime?>("enquiry_enEDDepartureDate",
                    Common.Utilities.GetTheDateTimeParsed(monthStartDate.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(monthEndDate.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enEDDepartureDate);
            }

            if (enquirySearchInputEntity.enDepartureValue == "last month")
            {
                var startDate = System.DateTime.Now;
                var reportingMonth = startDate.AddMonths(-1); // your desired month

                var monthStartDate = reportingMonth.AddDays(1 - reportingMonth.Day);

                var monthEndDate = monthStartDate.AddMonths(1).AddDays(-1);

                var enEDDepartureDate = new SolrQueryByRange<DateTime?>("enquiry_enEDDepartureDate",
                    Common.Utilities.GetTheDateTimeParsed(monthStartDate.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(monthEndDate.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enEDDepartureDate);
            }

            if (enquirySearchInputEntity.enDepartureValue == "this year")
            {
                var year = System.DateTime.Now.Year;

                var yearStartDate = new DateTime(year, 1, 1);

                var yearEndDate = new DateTime(year, 12, 31);

                var enEDDepartureDate = new SolrQueryByRange<DateTime?>("enquiry_enEDDepartureDate", Common.Utilities.GetTheDateTimeParsed(yearStartDate.ToString("dd-MM-yyyy")),
                    Common.Utilities.GetTheDateTimeParsed(yearEndDate.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enEDDepartureDate);
            }

            if (enquirySearchInputEntity.enDepartureValue == "any")
            {
                var enEDDepartureDate = new SolrQueryByRange<DateTime?>("enquiry_enEDDepartureDate", Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDepartureDateFrom),
                    Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDepartureDateTo));

                solrQueryList.Add(enEDDepartureDate);
            }


            var enClosedDays = enquirySearchInputEntity.enClosedDays;

            // The guard tests the operator string itself, so it holds whenever the operator is
            // "is". enClosedDate is passed to GetTheDateTimeParsed as it stands.
            if (enquirySearchInputEntity.enClosedDateValue == "is" &&
                !string.IsNullOrWhiteSpace(enquirySearchInputEntity.enClosedDateValue))
            {
                var enECCloseDate = new SolrQueryByRange<DateTime?>("enquiry_enECCloseDate", Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enClosedDate), Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enClosedDate));

                solrQueryList.Add(enECCloseDate);
            }

            if (enquirySearchInputEntity.enClosedDateValue == ">=" &&
                !string.IsNullOrWhiteSpace(enquirySearchInputEntity.enClosedDateValue))
            {
                var enECCloseDate = new SolrQueryByRange<DateTime?>("enquiry_enECCloseDate", Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enClosedDate), Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDateClosedTo));

                solrQueryList.Add(enECCloseDate);
            }

            if (enquirySearchInputEntity.enClosedDateValue == "<=" &&
                !string.IsNullOrWhiteSpace(enquirySearchInputEntity.enClosedDateValue))
            {
                var enECCloseDate = new SolrQueryByRange<DateTime?>("enquiry_enECCloseDate", Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDateClosedFrom), Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enClosedDate));

                solrQueryList.Add(enECCloseDate);
            }

            if (enquirySearchInputEntity.enClosedDateValue == "between" &&
                !string.IsNullOrWhiteSpace(enquirySearchInputEntity.enEDDateClosedFrom)
                && !string.IsNullOrWhiteSpace(enquirySearchInputEntity.enEDDateClosedTo))
            {
                var enECCloseDate = new SolrQueryByRange<DateTime?>("enquiry_enECCloseDate", Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDateClosedFrom), Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDateClosedTo));

                solrQueryList.Add(enECCloseDate);
            }

            if (enquirySearchInputEntity.enClosedDateValue == "less than days ago")
            {
                if (enquirySearchInputEntity.enClosedDays != 0)
                {
                    var days = System.DateTime.Now.AddDays(-Convert.ToInt32(enClosedDays));

                    var enECCloseDate = new SolrQueryByRange<DateTime?>("enquiry_enECCloseDate", Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(System.DateTime.Now.ToString("dd-MM-yyyy")));

                    solrQueryList.Add(enECCloseDate);
                }
            }

            if (enquirySearchInputEntity.enClosedDateValue == "more than days ago")
            {
                if (enquirySearchInputEntity.enClosedDays != 0)
                {
                    var days = System.DateTime.Now.AddDays(-Convert.ToInt32(enClosedDays));

                    var enECCloseDate = new SolrQueryByRange<DateTime?>("enquiry_enECCloseDate", Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDateClosedFrom), Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")));

                    solrQueryList.Add(enECCloseDate);
                }
            }

            if (enquirySearchInputEntity.enClosedDateValue == "in the past")
            {
                if (enquirySearchInputEntity.enClosedDays != 0)
                {
                    var days = System.DateTime.Now.AddDays(-Convert.ToInt32(enClosedDays));

                    var enECCloseDate = new SolrQueryByRange<DateTime?>("enquiry_enECCloseDate", Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(System.DateTime.Now.ToString("dd-MM-yyyy")));

                    solrQueryList.Add(enECCloseDate);
                }
            }

            if (enquirySearchInputEntity.enClosedDateValue == "days ago")
            {
                if (enquirySearchInputEntity.enClosedDays != 0)
                {
                    var days = System.DateTime.Now.AddDays(-Convert.ToInt32(enClosedDays));

                    var enECCloseDate = new SolrQueryByRange<DateTime?>("enquiry_enECCloseDate", Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")));

                    solrQueryList.Add(enECCloseDate);
                }
            }

            if (enquirySearchInputEntity.enClosedDateValue == "today")
            {
                var enECCloseDate = new SolrQueryByRange<DateTime?>("enquiry_enECCloseDate", Common.Utilities.GetTheDateTimeParsed(System.DateTime.Now.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(System.DateTime.Now.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enECCloseDate);
            }

            if (enquirySearchInputEntity.enClosedDateValue == "yesterday")
            {
                var days = System.DateTime.Now.AddDays(-1);
                var enECCloseDate = new SolrQueryByRange<DateTime?>("enquiry_enECCloseDate", Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enECCloseDate);
            }

            if (enquirySearchInputEntity.enClosedDateValue == "this week")
            {
                var startDate = System.DateTime.Now;
                while (startDate.DayOfWeek != System.DayOfWeek.Monday)
                {
                    startDate = startDate.AddDays(-1);
                }

                DateTime weekStart = startDate;
                DateTime weekEnds = startDate.AddDays(6);

                var enECCloseDate = new SolrQueryByRange<DateTime?>("enquiry_enECCloseDate", Common.Utilities.GetTheDateTimeParsed(weekStart.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(weekEnds.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enECCloseDate);
            }

            if (enquirySearchInputEntity.enClosedDateValue == "last week")
            {
                var startDate = System.DateTime.Now.AddDays(-7);

                while (startDate.DayOfWeek != System.DayOfWeek.Monday)
                {
                    startDate = startDate.AddDays(-1);
                }

                DateTime weekStart = startDate;
                DateTime weekEnds = startDate.AddDays(6);

                var enECCloseDate = new SolrQueryByRange<DateTime?>("enquiry_enECCloseDate", Common.Utilities.GetTheDateTimeParsed(weekStart.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(weekEnds.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enECCloseDate);
            }

            if (enquirySearchInputEntity.enClosedDateValue == "last 2 weeks")
            {
                var startDate = System.DateTime.Now.AddDays(-14);

                while (startDate.DayOfWeek != System.DayOfWeek.Monday)
                {
                    startDate = startDate.AddDays(-1);
                }

                DateTime weekStart = startDate;
                DateTime weekEnds = startDate.AddDays(13);


                var enECCloseDate = new SolrQueryByRange<DateTime?>("enquiry_enECCloseDate",
                    Common.Utilities.GetTheDateTimeParsed(weekStart.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(weekEnds.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enECCloseDate);
            }

            if (enquirySearchInputEntity.enClosedDateValue == "this month")
            {
                var startDate = System.DateTime.Now;
                var monthStartDate = startDate.AddDays(1 - startDate.Day);

                var monthEndDate = monthStartDate.AddMonths(1).AddDays(-1);


                var enECCloseDate = new SolrQueryByRange<DateTime?>("enquiry_enECCloseDate", Common.Utilities.GetTheDateTimeParsed(monthStartDate.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(monthEndDate.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enECCloseDate);
            }

            if (enquirySearchInputEntity.enClosedDateValue == "last month")
            {
                var startDate = System.DateTime.Now;
                var reportingMonth = startDate.AddMonths(-1); // your desired month

                var monthStartDate = reportingMonth.AddDays(1 - reportingMonth.Day);
                var monthEndDate = monthStartDate.AddMonths(1).AddDays(-1);

                var enECCloseDate = new SolrQueryByRange<DateTime?>("enquiry_enECCloseDate", Common.Utilities.GetTheDateTimeParsed(monthStartDate.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(monthEndDate.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enECCloseDate);
            }

            if (enquirySearchInputEntity.enClosedDateValue == "this year")
            {
                var year = System.DateTime.Now.Year;
                var yearStartDate = new DateTime(year, 1, 1);
                var yearEndDate = new DateTime(year, 12, 31);

                var enECCloseDate = new SolrQueryByRange<DateTime?>("enquiry_enECCloseDate", Common.Utilities.GetTheDateTimeParsed(yearStartDate.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(yearEndDate.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enECCloseDate);
            }

            if (enquirySearchInputEntity.enClosedDateValue == "any")
            {
                var enECCloseDate = new SolrQueryByRange<DateTime?>("enquiry_enECCloseDate", Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDateClosedFrom), Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDateClosedTo));

                solrQueryList.Add(enECCloseDate);
            }

            var enDateAddedDays = enquirySearchInputEntity.enDateAddedDays;

            if (enquirySearchInputEntity.enDateAddedvalue == "is" &&
                !string.IsNullOrWhiteSpace(enquirySearchInputEntity.enDateAddedDate))
            {
                var enEDDateAdded = new SolrQueryByRange<DateTime?>("enquiry_enEDDateAdded", Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enDateAddedDate), Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enDateAddedDate));

                solrQueryList.Add(enEDDateAdded);
            }

            if (enquirySearchInputEntity.enDateAddedvalue == ">=" &&
                !string.IsNullOrWhiteSpace(enquirySearchInputEntity.enDateAddedDate))
            {
                var enEDDateAdded = new SolrQueryByRange<DateTime?>("enquiry_enEDDateAdded", Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enDateAddedDate), Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDateAddedTo));

                solrQueryList.Add(enEDDateAdded);
            }


            if (enquirySearchInputEntity.enDateAddedvalue == "<=" &&
                !string.IsNullOrWhiteSpace(enquirySearchInputEntity.enDateAddedDate))
            {
                var enEDDateAdded = new SolrQueryByRange<DateTime?>("enquiry_enEDDateAdded", Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDateAddedFrom), Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enDateAddedDate));

                solrQueryList.Add(enEDDateAdded);
            }

            if (enquirySearchInputEntity.enDateAddedvalue == "between" &&
                !string.IsNullOrWhiteSpace(enquirySearchInputEntity.enEDDateAddedFrom)
                && !string.IsNullOrWhiteSpace(enquirySearchInputEntity.enEDDateAddedTo))
            {
                var enEDDateAdded = new SolrQueryByRange<DateTime?>("enquiry_enEDDateAdded", Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDateAddedFrom), Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDateAddedTo));

                solrQueryList.Add(enEDDateAdded);
            }

            if (enquirySearchInputEntity.enDateAddedvalue == "less than days ago")
            {
                if (enquirySearchInputEntity.enDateAddedDays != 0)
                {
                    var days = System.DateTime.Now.AddDays(-Convert.ToInt32(enDateAddedDays));

                    var enEDDateAdded = new SolrQueryByRange<DateTime?>("enquiry_enEDDateAdded", Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(System.DateTime.Now.ToString("dd-MM-yyyy")));

                    solrQueryList.Add(enEDDateAdded);
                }
            }

            if (enquirySearchInputEntity.enDateAddedvalue == "more than days ago")
            {
                if (enquirySearchInputEntity.enDateAddedDays != 0)
                {
                    var days = System.DateTime.Now.AddDays(-Convert.ToInt32(enDateAddedDays));

                    var enEDDateAdded = new SolrQueryByRange<DateTime?>("enquiry_enEDDateAdded", Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDateAddedFrom), Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")));

                    solrQueryList.Add(enEDDateAdded);
                }
            }

            if (enquirySearchInputEntity.enDateAddedvalue == "in the past")
            {
                if (enquirySearchInputEntity.enDateAddedDays != 0)
                {
                    var days = System.DateTime.Now.AddDays(-Convert.ToInt32(enDateAddedDays));

                    var enEDDateAdded = new SolrQueryByRange<DateTime?>("enquiry_enEDDateAdded", Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(System.DateTime.Now.ToString("dd-MM-yyyy")));

                    solrQueryList.Add(enEDDateAdded);
                }
            }

            if (enquirySearchInputEntity.enDateAddedvalue == "days ago")
            {
                if (enquirySearchInputEntity.enDateAddedDays != 0)
                {
                    var days = System.DateTime.Now.AddDays(-Convert.ToInt32(enDateAddedDays));

                    var enEDDateAdded = new SolrQueryByRange<DateTime?>("enquiry_enEDDateAdded", Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")));

                    solrQueryList.Add(enEDDateAdded);
                }
            }

            if (enquirySearchInputEntity.enDateAddedvalue == "today")
            {
                var enEDDateAdded = new SolrQueryByRange<DateTime?>("enquiry_enEDDateAdded", Common.Utilities.GetTheDateTimeParsed(System.DateTime.Now.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(System.DateTime.Now.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enEDDateAdded);
            }

            if (enquirySearchInputEntity.enDateAddedvalue == "yesterday")
            {
                var days = System.DateTime.Now.AddDays(-1);
                var enEDDateAdded = new SolrQueryByRange<DateTime?>("enquiry_enEDDateAdded", Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(days.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enEDDateAdded);
            }

            if (enquirySearchInputEntity.enDateAddedvalue == "this week")
            {
                var startDate = System.DateTime.Now;
                while (startDate.DayOfWeek != System.DayOfWeek.Monday)
                {
                    startDate = startDate.AddDays(-1);
                }

                DateTime weekStart = startDate;
                DateTime weekEnds = startDate.AddDays(6);

                var enEDDateAdded = new SolrQueryByRange<DateTime?>("enquiry_enEDDateAdded", Common.Utilities.GetTheDateTimeParsed(weekStart.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(weekEnds.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enEDDateAdded);
            }

            if (enquirySearchInputEntity.enDateAddedvalue == "last week")
            {
                var startDate = System.DateTime.Now.AddDays(-7);

                while (startDate.DayOfWeek != System.DayOfWeek.Monday)
                {
                    startDate = startDate.AddDays(-1);
                }

                DateTime weekStart = startDate;
                DateTime weekEnds = startDate.AddDays(6);

                var enEDDateAdded = new SolrQueryByRange<DateTime?>("enquiry_enEDDateAdded", Common.Utilities.GetTheDateTimeParsed(weekStart.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(weekEnds.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enEDDateAdded);
            }

            if (enquirySearchInputEntity.enDateAddedvalue == "last 2 weeks")
            {
                var startDate = System.DateTime.Now.AddDays(-14);

                while (startDate.DayOfWeek != System.DayOfWeek.Monday)
                {
                    startDate = startDate.AddDays(-1);
                }

                DateTime weekStart = startDate;
                DateTime weekEnds = startDate.AddDays(13);


                var enEDDateAdded = new SolrQueryByRange<DateTime?>("enquiry_enEDDateAdded",
                    Common.Utilities.GetTheDateTimeParsed(weekStart.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(weekEnds.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enEDDateAdded);
            }

            if (enquirySearchInputEntity.enDateAddedvalue == "this month")
            {
                var startDate = System.DateTime.Now;
                var monthStartDate = startDate.AddDays(1 - startDate.Day);

                var monthEndDate = monthStartDate.AddMonths(1).AddDays(-1);


                var enEDDateAdded = new SolrQueryByRange<DateTime?>("enquiry_enEDDateAdded", Common.Utilities.GetTheDateTimeParsed(monthStartDate.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(monthEndDate.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enEDDateAdded);
            }

            if (enquirySearchInputEntity.enDateAddedvalue == "last month")
            {
                var startDate = System.DateTime.Now;
                var reportingMonth = startDate.AddMonths(-1); // your desired month

                var monthStartDate = reportingMonth.AddDays(1 - reportingMonth.Day);
                var monthEndDate = monthStartDate.AddMonths(1).AddDays(-1);

                var enEDDateAdded = new SolrQueryByRange<DateTime?>("enquiry_enEDDateAdded", Common.Utilities.GetTheDateTimeParsed(monthStartDate.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(monthEndDate.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enEDDateAdded);
            }

            if (enquirySearchInputEntity.enDateAddedvalue == "this year")
            {
                var year = System.DateTime.Now.Year;
                var yearStartDate = new DateTime(year, 1, 1);
                var yearEndDate = new DateTime(year, 12, 31);

                var enEDDateAdded = new SolrQueryByRange<DateTime?>("enquiry_enEDDateAdded", Common.Utilities.GetTheDateTimeParsed(yearStartDate.ToString("dd-MM-yyyy")), Common.Utilities.GetTheDateTimeParsed(yearEndDate.ToString("dd-MM-yyyy")));

                solrQueryList.Add(enEDDateAdded);
            }

            if (enquirySearchInputEntity.enDateAddedvalue == "any")
            {
                var enEDDateAdded = new SolrQueryByRange<DateTime?>("enquiry_enEDDateAdded", Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDateAddedFrom), Common.Utilities.GetTheDateTimeParsed(enquirySearchInputEntity.enEDDateAddedTo));

                solrQueryList.Add(enEDDateAdded);
            }


            // Every collected clause is ANDed. With no clauses at all, the query matches every
            // document instead of none.
            AbstractSolrQuery allQuery = null;
            if (solrQueryList.Count > 0)
            {
                foreach (var solrQuery in solrQueryList)
                {
                    if (allQuery != null)
                    {
                        // Each clause is wrapped as an AND term, so a clause built with OR keeps
                        // its own grouping.
                        allQuery = allQuery && solrQuery;
                    }
                    else
                    {
                        allQuery = solrQuery;
                    }
                }
            }
            else
            {
                allQuery = SolrQuery.All;
            }


            var extraParams = new Dictionary<string, string>();
            // Forces the XML response writer, which is the format SolrNet's response parser reads.
            extraParams.Add("wt", "xml");


            // Start is the zero-based offset of the page, for example page 3 with 20 per page
            // gives 40. RequestingPageNumber must be 1 or more, because page 0 gives a negative
            // offset.
            var options = new QueryOptions
            {
                StartOrCursor = new StartOrCursor.Start((enquirySearchInputEntity.RequestingPageNumber - 1) *
                                                        enquirySearchInputEntity.EnquiriesPerPage),

                Rows = enquirySearchInputEntity.EnquiriesPerPage,

                ExtraParams = extraParams,
                Facet = new FacetParameters
                {
                    Queries = new[]
                    {
                        new SolrFacetFieldQuery("enquiry_enCode") { Limit = 50 }
                    }
                }
            };

            // Sorting applies only when a field name is given; otherwise Solr's default order is
            // used. IsSortByAscending false gives descending order.
            if (!string.IsNullOrWhiteSpace(enquirySearchInputEntity.SortByField))
            {
                options.OrderBy = new[]
                {
                    new SortOrder(enquirySearchInputEntity.SortByField,
                        !enquirySearchInputEntity.IsSortByAscending ? Order.DESC : Order.ASC)
                };
            }

            var all = _solr.Query(allQuery, options);

            enquiriesSearchResults.EnquirySearchResults = all.ToList();
            // NumFound is the total number of matches across all pages, not the number of rows
            // returned for this page.
            enquiriesSearchResults.SearchResultsEnquiriesCount = all.NumFound;
            return enquiriesSearchResults;
        }

        ///<summary>
        /// Gets the Regular Expression of which searches through the index
        ///</summary>
        private string RegularExpression(string searchText)
        {
            // The text must already be escaped, because only the surrounding * characters should
            // act as wildcards. For example "smi" becomes "*smi*".
            return "*" + @searchText + "*";
        }

        ///<summary>
        /// Gets the fuzzy search filter text.
        ///</summary>
        private string Fuzzy(string searchText, double d)
        {
            // Appends Solr's fuzzy operator to a term, for example "smith" with 0.7 becomes
            // "smith~0.7". The text must already be escaped.
            return searchText + "~" + d;
        }

        ///<summary>
        /// Escapes query syntax characters so the value is matched literally.
        ///</summary>
        private static string EscapeQueryValue(string value)
        {
            // Every query-syntax character, and every whitespace character, gets a backslash so it
            // is matched literally. For example "smith-jones" becomes "smith\-jones" and "new
            // york" becomes "new\ york", which keeps a multi-word value as one term. Callers must
            // escape before adding their own ~ or * wrappers, never after.
            return Regex.Replace(value, @"[+\-&|!(){}\[\]^""~*?:\\/\s]", @"\$0");
        }
    }
}
