/*
 * Integration tests that store business entities through a test database context and read them
 * back: templates loaded from XML, organizations with additional fields, reports with values,
 * extra keys and notifications, state changes, copies made from a sample, and filtered, paged
 * organization lists. Each test opens a context with TestDatabase.Context and builds entities with
 * the TestDatabase helpers. It persists them with Save or SaveReport, then SaveChanges, and
 * disposes the context. A second context then reloads them by id, OKPO or code, so the assertions
 * see what reached the database rather than objects still held by the first session. Broken
 * business rules surface as a ValidationFailedException whose message carries each failed rule's
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using OfflineApplication.Business.Misc;
using OfflineApplication.Business.Model;
using OfflineApplication.Business.Validation;
using Xunit;

namespace OfflineApplication.Tests.Business
{
    /// <summary>
    /// xUnit runs classes in the same named collection one after another, so these tests never run
    /// in parallel against the shared test database.
    /// </summary>
    [Collection("Database")]
    public class EntityTests
    {
        [Fact]
        public void TemplateFromXmlIsStoredWithItsFormAndBodyAndReadBack()
        {
            // The id is kept outside the first context so that the second, fresh context must load
            // the template from the database.
            int id;
            using (var context = TestDatabase.Context())
            {
                id = TestDatabase.StoreTemplate(context, 610001, "okved").Id;
            }
            using (var context = TestDatabase.Context())
            {
                // The lookup is by template code and version string, not by id; the asserted id
                // proves it finds the row stored above.
                var template = context.GetByTemplateCodeAndVersion(610001, "01-02-2020");
                Assert.Equal(id, template.Id);
                Assert.Equal("0600001", template.Okud);
                Assert.Equal("1-Т", template.Shifr);
                Assert.Equal(WsrtPeriodType.Quarterly, template.PeriodType);
                // Inside one NHibernate session the same row comes back as the same instance,
                // which is what Assert.Same relies on here and at the next line.
                Assert.Same(template, template.Form.ActualTemplate);
                Assert.Same(template.Form, context.GetActualTemplate(610001));
                Assert.Equal("okved", template.ExtraKeys.Single().TitledFieldKey);
                // The stored body is a zip; it is unpacked and parsed back into a WsrtTemplate to
                // check that the bytes survived the round trip.
                var body = WsrtTemplate.LoadFromBytes(new DictionaryLoader().UnpackZip(template.TemplateBody.Body));
                Assert.Equal(610001, body.Code);
                Assert.Equal("Сведения о продукции", body.Name);
                // Casting the private _okud field to a string and matching "600001" anywhere finds
                // the stored "0600001", and the code filter narrows the count to exactly this
                // template.
                Assert.Equal(1, context.Session.CreateCriteria<Template>()
                    .Add(NHibernate.Criterion.Restrictions.InsensitiveLike(NHibernate.Criterion.Projections.Cast(NHibernate.NHibernateUtil.String,
                        NHibernate.Criterion.Projections.Property("_okud")), "600001", NHibernate.Criterion.MatchMode.Anywhere))
                    .Add(NHibernate.Criterion.Restrictions.Eq("Code", 610001L)).List().Count);
            }
        }

        [Fact]
        public void OrganizationWithAdditionalFieldsIsSavedCheckedAndReadBack()
        {
            using (var context = TestDatabase.Context())
            {
                var organization = new Organization { Okpo = "7654321", ShortName = "ООО Ромашка" };
                // OKATO is single-valued and goes through UpdateOrInsertNotMultipleFieldValue,
                // while the natural-monopoly mark is multi-valued and takes its codes as a list.
                organization.UpdateOrInsertNotMultipleFieldValue(Organization.AdditionalFieldCodeOkato, "4500000000");
                organization.UpdateOrInsertFieldValueByRespondentAttributeCode(Organization.RespondentAttributeNaturalMonopolyMarkCodes, "1", "3");
                organization.Save(context.Session);
                context.SaveChanges();
            }
            using (var context = TestDatabase.Context())
            {
                var organization = context.GetByOkpo("7654321");
                // The OKPO was given as seven digits and comes back left-padded to eight, so
                // "7654321" reads as "07654321".
                Assert.Equal("07654321", organization.Okpo);
                Assert.Equal("4500000000", organization[Organization.AdditionalFieldCodeOkato].Value);
                // The order of multiple values is not fixed, so they are sorted before comparing.
                Assert.Equal(new[] { "1", "3" }, organization.GetMultipleFieldValues(Organization.AdditionalFieldCodeNaturalMonopolyMark).OrderBy(v => v));
                Assert.Equal(new[] { "4500000000" }, context.GetValuesByOrganizationId(organization.Id, organization[Organization.AdditionalFieldCodeOkato].Field.Id));

                // Passing only "3" replaces the earlier set {"1","3"}, as the read in the third
                // context shows.
                organization.UpdateOrInsertFieldValueByRespondentAttributeCode(Organization.RespondentAttributeNaturalMonopolyMarkCodes, "3");
                organization.Save(context.Session);
                context.SaveChanges();

                // The twin's OKPO is already padded, so it collides with the stored organization;
                // its OKATO also holds a non-digit.
                var twin = new Organization { Okpo = "07654321", ShortName = "Двойник" };
                twin.UpdateOrInsertNotMultipleFieldValue(Organization.AdditionalFieldCodeOkato, "45А");
                // Save reports both failures in one exception, so validation goes on past the
                // first broken rule instead of stopping there.
                var error = Assert.Throws<ValidationFailedException>(() => twin.Save(context.Session));
                Assert.Contains("Организация с таким ОКПО уже существует", error.Message);
                Assert.Contains("Код ОКАТО должен содержать только цифры", error.Message);
            }
            using (var context = TestDatabase.Context())
            {
                // The failed twin save left the stored organization as it was, with only mark "3".
                Assert.Equal(new[] { "3" }, context.GetByOkpo("7654321").GetMultipleFieldValues(Organization.AdditionalFieldCodeNaturalMonopolyMark));
            }
        }

        [Fact]
        public void ReportWithValuesExtraKeyAndNotificationIsSavedAndReadBack()
        {
            int id;
            var ssoId = Guid.NewGuid();
            using (var context = TestDatabase.Context())
            {
                var template = TestDatabase.StoreTemplate(context, 620001, "okved");
                var organization = TestDatabase.StoreOrganization(context, "1111111", "ООО Лютик");
                // The arguments are the year 2024, the period number 2 and the total value "150.5"
                // put into the report body.
                var report = TestDatabase.NewReport(template, organization, 2024, 2, "150.5");
                report.SaveReport(context.Session);
                context.SaveChanges();

                var notification = new ReportNotification(report, ReportState.Ok, "Отчет принят")
                {
                    Type = ReportNotificationType.Receipt,
                    NotificationDate = new DateTime(2024, 7, 1, 10, 0, 0),
                    LoadDate = new DateTime(2024, 7, 2),
                    SsoId = ssoId
                };
                // The notification is linked through the report with the same SsoId, so
                // GetNotificationBySsoId below can find it by that id.
                report.AddReportNotification(notification, ssoId);
                report.Save(context.Session);
                context.SaveChanges();
                id = report.Id;
            }
            using (var context = TestDatabase.Context())
            {
                var report = context.GetById<ReportDocument>(id);
                Assert.Equal("01111111", report.Organization.Okpo);
                Assert.Equal(2024, report.PeriodYear);
                Assert.Equal(2, report.PeriodNumber);
                Assert.Equal(WsrtPeriodType.Quarterly, report.PeriodType);
                Assert.Equal("150.5", TestDatabase.Total(report));
                // The okved extra key is looked up through the template, and the report is indexed
                // by it to get its stored value.
                Assert.Equal("10.1", report[report.Template.GetExtraKey("okved")]);
                Assert.Equal(ReportState.Ok, report.TargetState);
                Assert.Equal(ssoId, report.SsoId);
                var notification = report.Notifications.Single();
                // With a single notification, LastNotification is that same instance.
                Assert.Same(notification, report.LastNotification);
                Assert.Equal("Отчет принят", notification.TextBody);
                Assert.Equal(ReportNotificationType.Ticket, notification.Type);
                Assert.Same(notification, context.GetNotificationBySsoId(ssoId));
                Assert.Same(report, context.GetAllReportsByTemplate(report.Template).Single());
            }
        }

        [Fact]
        public void ReportIsValidatedWithPreviousPeriodAndMustBeUnique()
        {
            using (var context = TestDatabase.Context())
            {
                var template = TestDatabase.StoreTemplate(context, 630001, "okved");
                var organization = TestDatabase.StoreOrganization(context, "2222222", "ООО Василек");
                // These two Q4 2024 reports differ in their total and in the extra argument; both
                // save, while the twin below repeats only the first one's key and is rejected.
                // Uniqueness therefore depends on the extra key value, not on the total.
                TestDatabase.NewReport(template, organization, 2024, 4, "100").SaveReport(context.Session);
                TestDatabase.NewReport(template, organization, 2024, 4, "999", "10.2").SaveReport(context.Session);
                context.SaveChanges();

                // Period 1 of 2025 follows period 4 of 2024, so the previous report is the Q4 one
                // whose key matches, and its cell reads "100", not "999".
                var next = TestDatabase.NewReport(template, organization, 2025, 1, "50");
                // Extra key values are refreshed on the new report before ValidateReport, which
                // then stores its result as ValidationLastResult.
                next.RefreshExtraKeysValues();
                var result = next.ValidateReport(context.Session);
                Assert.Same(result, next.ValidationLastResult);
                Assert.Equal("100", ((WsrValueContainer)next.WsrBody.PreviousReport.FindReportObject("[1][1][3]", false)).Value);
                // Two periods back is Q3 2024, where nothing is stored, so the lookup returns
                // null.
                Assert.Null(OfflineDbSessionContext.GetReportByPeriodDifference(next, -2, context.Session));
                Assert.Equal("validation", new ReportDocumentValidation(next).ValidationXml.DocumentElement.LocalName);

                var twin = TestDatabase.NewReport(template, organization, 2024, 4, "1");
                var error = Assert.Throws<ValidationFailedException>(() => twin.SaveReport(context.Session));
                Assert.Contains(ReportDocument.REPORT_NOT_UNIQUE_ERROR_MESSAGE, error.Message);
            }
        }

        [Fact]
        public void BodyLaidOverAReportWithASavedDraftIsTheOneItThenHolds()
        {
            using (var context = TestDatabase.Context())
            {
                var template = TestDatabase.StoreTemplate(context, 660001);
                var organization = TestDatabase.StoreOrganization(context, "6666666", "ООО Мак");
                var report = TestDatabase.NewReport(template, organization, 2024, 1, "1");
                report.SaveDraft(context.Session);

                // the report as the server holds it, laid over the stored one as the report loader does
                var fresh = TestDatabase.NewReport(template, organization, 2024, 1, "2");
                // OverrideReportBody takes the incoming document's Body bytes; the total
                // afterwards is "2", so it wins over the draft "1" saved just above.
                ReportDocument.OverrideReportBody(report, new ReportDocument(template) { Body = fresh.WsrBody.GetXmlBytes(false, false) });
                Assert.Equal("2", TestDatabase.Total(report));
            }
        }

        [Fact]
        public void ReportStateChangeIsStored()
        {
            int id;
            using (var context = TestDatabase.Context())
            {
                var template = TestDatabase.StoreTemplate(context, 640001);
                var report = TestDatabase.NewReport(template, TestDatabase.StoreOrganization(context, "3333333", "ООО Ландыш"), 2024, 1, "1");
                report.SaveReport(context.Session);
                // A report that has just been saved can still be modified.
                Assert.True(report.CanModify);
                report.ChangeState(ReportState.Sent);
                report.Save(context.Session);
                context.SaveChanges();
                id = report.Id;
            }
            using (var context = TestDatabase.Context())
            {
                var report = context.GetById<ReportDocument>(id);
                Assert.Equal(ReportState.Sent, report.TargetState);
                // SaveReport left the state as Saved, and ChangeState keeps that as PreviousState
                // while moving to Sent and setting SendDate.
                Assert.Equal(ReportState.Saved, report.PreviousState);
                Assert.NotNull(report.SendDate);
                // Once sent, the report can no longer be modified.
                Assert.False(report.CanModify);
                Assert.Equal("Отправлен", ReportStateFormatter.GetReportStateName(report.TargetState));
            }
        }

        [Fact]
        public void ReportCopiedBySampleIsNamedByItsOwnPeriod()
        {
            using (var context = TestDatabase.Context())
            {
                var template = TestDatabase.StoreTemplate(context, 650001);
                var sample = TestDatabase.NewReport(template, new Organization { Okpo = "4444444", ShortName = "ООО Ромашка" }, 2026, 1, "1");
                // as the editor copies a sample: its body through the draft, then the period box
                var copy = new ReportDocument(template, 2026) { Draft = sample.WsrBody.GetXmlBytes(false, false) };
                // UpdateReportBody builds the body from the Draft bytes copied from the sample,
                // which is for period 1.
                copy.UpdateReportBody();
                copy.PeriodNumber = 2;
                // The name follows the period set after the copy: period 2 of the quarterly form
                // is coded 0402, and the OKPO is padded to 04444444.
                Assert.EndsWith("_04444444_2026_0402", copy.ReportFileName);
            }
        }

        [Fact]
        public void FilterRuleAndPagedDataSourceReturnMatchingRowsOnly()
        {
            using (var context = TestDatabase.Context())
            {
                // The 101 organizations get OKPOs 5500000 to 5500100, one more than the page size
                // of 100.
                for (int i = 0; i < 101; i++)
                {
                    new Organization { Okpo = (5500000 + i).ToString(), ShortName = "Пачка " + i }.Save(context.Session);
                }
                new Organization { Okpo = "5600000", ShortName = "Другая" }.Save(context.Session);
                context.SaveChanges();

                var source = new OrganizationDataSource(new Dictionary<string, string> { { "Okpo", "ОКПО" }, { "ShortName", "Наименование" } }, context);
                // (by name: the OKPOs other tests draw at random may hold any digits)
                source.ApplyFilter("пачка");
                Assert.Equal(101, source.TotalRowsCount);
                // The first page holds 100 of the 101 matches, so a next page exists.
                Assert.Equal(100, source.GetCurrentPageData().Count);
                Assert.True(source.NextPageAvailable);
                source.MoveToNextPage();
                // The second page holds only the last match, 5500100, padded to 05500100 and shown
                // as the first column, OKPO.
                Assert.Equal("05500100", source.GetCurrentPageData().Single().FieldValues[0]);
                Assert.False(source.NextPageAvailable);
                // A new filter replaces the old one, and the match is case-insensitive: "другая"
                // finds "Другая".
                source.ApplyFilter("другая");
                Assert.Equal("Другая", source.GetCurrentPageData().Single().DataObject.ShortName);

                // The property rule matches "Пачка 7" exactly, so "Пачка 70" to "Пачка 79" are
                // left out, and the single hit has OKPO 5500000 + 7.
                var rules = new IFilterRule<Organization>[] { new PropertyEqualityFilterRule<Organization, string>("ShortName", "Пачка 7") };
                var all = context.GetAll<Organization>();
                Assert.Equal("05500007", all.Where(o => FilterDocumentCollectionBase<Organization>.Validate(o, rules)).Single().Okpo);

                // a rule's handler of Changed sees the new value
                var byDate = new ReportDocumentNotificationsFilterRule(false);
                var seen = DateTime.MinValue;
                // The handler reads Value back, so Changed must fire after the new value is
                // assigned.
                byDate.Changed += (sender, e) => seen = byDate.Value;
                byDate.Value = new DateTime(2024, 7, 1);
                Assert.Equal(new DateTime(2024, 7, 1), seen);
            }
        }
    }
}
