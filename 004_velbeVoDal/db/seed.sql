-- Smallest data the programs need: rows the code looks up by fixed values, one administrator
-- (sign in as admin / admin) and a few countries and cities.

INSERT INTO SystemControls (syCode, syDefaultController, syNumberOfDisplayedRows, sySessionControlTimeout)
VALUES (1, 'Home', '50', '60');
INSERT INTO DuplicatesStatus (ID, dsDuplicateStatus) VALUES (1, true);
INSERT INTO TickerTapes (ID, TickerText) VALUES (1, 'Welcome to velbeVo');

INSERT INTO LanguageCodes (lcID, lcCode, lcName, lcCultureCode, lcISO639) VALUES
  (49, 'en-GB', 'English (United Kingdom)', 'en-GB', 'en'),
  (50, 'es-ES', 'Spanish (Spain)', 'es-ES', 'es'),
  (51, 'pt-PT', 'Portuguese (Portugal)', 'pt-PT', 'pt');
INSERT INTO WhiteLabels (wlCode, wlName, wlLanguageCode, wlURL, wlStatus) VALUES (1, 'velbeVo', 49, 'http://127.0.0.1', 'L');
INSERT INTO Sources (soCode, soDescription, soStatus, soAffiliate, soLanguageCode, soWhiteLabelCode, soIsPrioritySource, soIsReadOnly, soIsApproved)
VALUES (1, 'DEFAULT', 'L', 'N', 49, 1, false, false, true), (2, 'ALL', 'L', 'N', 49, 1, false, false, true);
INSERT INTO EmailTemplates (etCode, etLanguage, etSubject, etTemplate, etStatus, etLanguageCode, etWhiteLabelCode, etSoCode, etTemplateType, etIsMaster, etDescription)
VALUES ('Automatic Email Confirmation', 'en-GB', 'Your enquiry ##EnquiryRef##',
        '<p>Thank you for your enquiry. Our reservations team will be in touch shortly.</p>', 'L', 49, 1, 1,
        'Automatic Email Confirmation', true, 'Acknowledgement sent when an enquiry arrives by email');

INSERT INTO Roles (id, name) VALUES (1, 'Admin'), (2, 'SuperAdmin'), (3, 'Senior Manager'), (4, 'Resteam');
INSERT INTO Users (usID, usCode, usDescription, usStatus, usFirstName, usLastName, usPassword, usEmailAddress, usWhiteLabel, usControllerRefresh, usIsReportTeam)
VALUES (1, 'admin', 'Administrator', 'L', 'Admin', 'User', 'admin', 'admin@velbevo.example', 1, 60, false);
INSERT INTO UserRoles (Userid, Roleid) VALUES (1, 1), (1, 2);

INSERT INTO UserTimeZones (tzCode, tzDescription, tzAdjustmentTime, tzStatus) VALUES
  (1, 'GMT', 0, 'L'), (2, 'CET', 1, 'L'), (3, 'EST', -5, 'L');
INSERT INTO Countries (coCode, coName, coStatus, coTimeZoneCode) VALUES
  (1, 'United Kingdom', 'L', 1), (2, 'France', 'L', 2), (3, 'Spain', 'L', 2), (4, 'United States', 'L', 3);
INSERT INTO Cities (ciDescription, ciCountryCode, ciStatus) VALUES
  ('London', 1, 'L'), ('Manchester', 1, 'L'), ('Paris', 2, 'L'), ('Madrid', 3, 'L'), ('New York', 4, 'L');
INSERT INTO Currencies (cu_Id, cu_Currencies, cu_CurrencyGBPConversion) VALUES (1, 'GBP', 1), (2, 'EUR', 0.86), (3, 'USD', 0.79);
INSERT INTO DeadReasons (drReason, drStatus) VALUES ('No reply after chasing', 'L'), ('Client did not respond', 'L');

-- Tracking: the functionality and parameter names the code records under.
INSERT INTO Functionalities (fnFunctionality)
SELECT unnest(ARRAY['Added New Client', 'Added New Traveller', 'Added Property', 'Added QACheck', 'Added Specific Apartment',
  'Audited QuerySchedule', 'Changed Assigned User for an Enquiry', 'Changed Duplicate Status', 'Changed Service Announcement',
  'Create Query', 'Dashboard View', 'Delete Query', 'Deleted QACheck', 'LandLord Responded with Availability',
  'LandLord Responded with NoAvailability', 'Made Query Default', 'New enquiry added from API',
  'New enquiry added from MatchForm', 'New enquiry added from TAS',
  'Not Responded CheckAvailbilities View', 'Query View', 'QuerySchedule Create', 'QuerySchedule Delete', 'QuerySchedule Run',
  'QuerySchedule Update', 'Refreshed Dashboard', 'Removed Default Query', 'Removed ShortListed Property', 'Save Enquiry',
  'Saved Property From ShortList Tab', 'Search Record', 'Searched For Client', 'Searched For Traveller',
  'Selected His/Her Buddy As', 'Sent AutoAcknowledgement', 'Sent AutoAcknowledgementEmail', 'Sent BookNow Email',
  'Sent CheckAvailability Email', 'Sent EmailsTab Email', 'Sent GenerateProposal Email', 'Update Query',
  'Updated Enquiry from MatchForm', 'Updated Property From LandLoardForm', 'Updated QACheck', 'Viewed BookNow',
  'Viewed CheckAvailability', 'Viewed GenerateProposal', 'Viewed Property From SearchTab']);
INSERT INTO RequestKeys (rqKey)
SELECT unnest(ARRAY['User', 'EnquiryCode', 'PropertyName', 'QueryName', 'QueryType', 'ScheduleName', 'TemplateType',
  'SourceName', 'AssignedUser', 'ChangedAssignee', 'SelectedBuddy', 'SelectedRole', 'SelectedUser']);

-- The dashboard's global query, and the one Resteam users start from, with the columns they show.
INSERT INTO UserQueries (UserQueryId, QueryName, QueryType, CreatedDate) VALUES
  (1, 'All enquiries', 'Global', localtimestamp), (2, '$All enquiries$', NULL, localtimestamp);
INSERT INTO SelectedColumns (UserQueryId, ColumnSelected, CreatedDate)
SELECT q, c, localtimestamp FROM unnest(ARRAY[1, 2]) q, unnest(ARRAY['enCode', 'usFullName', 'enClientName', 'enCDCompanyName',
  'coName', 'ciDescription', 'disDateOfArrival', 'enEDNights', 'enProgress', 'enEDUserAssigned', 'enEDDateAdded']) c;

-- Rows above were given explicit keys; move every identity past the highest key.
DO $$
DECLARE r record;
BEGIN
  FOR r IN SELECT table_name, column_name FROM information_schema.columns
           WHERE table_schema = current_schema() AND is_identity = 'YES' LOOP
    EXECUTE format('SELECT setval(pg_get_serial_sequence(%L, %L), coalesce((SELECT max(%I) FROM %I), 0) + 1, false)',
                   r.table_name, r.column_name, r.column_name, r.table_name);
  END LOOP;
END $$;
