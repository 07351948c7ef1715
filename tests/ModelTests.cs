/*
 * Tests the written form model, job control, document model repository and vocabulary caches
 * against the cds server. Models and vocabularies are stored on departments, so several tests
 * first save a short chain of departments under a facility, then read from the child to show which
 * lookups reach its ancestors. The job test moves two jobs through the numeric states the server
 * reports. One test captures System.Diagnostics trace output to check what the repository logs for
 * a returned model.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SyteLio.ServerAccess;
using SyteLio.ServerAccess.WSDocModel;
using SyteLio.ServerAccess.WSVocabulary;
using Xunit;
using static SyteLio.ServerAccess.Tests.CdsFixture;

namespace SyteLio.ServerAccess.Tests
{
	/// <summary>
	/// Written form models, jobs, document models and vocabularies.
	/// </summary>
	[Collection("cds")]
	public class ModelTests
	{
		private CdsFixture cds_;
		/// <summary>
		/// The two worktypes share a code system and differ only by code, which lets the repository
		/// tests tell the models on related departments apart.
		/// </summary>
		private static CodedValue letter = new CodedValue { code = "LTR", codeSystem = "Worktype", displayName = "Letter" };
		private static CodedValue report = new CodedValue { code = "RPT", codeSystem = "Worktype", displayName = "Report" };

		public ModelTests(CdsFixture cds)
		{
			cds_ = cds;
		}

		/// <summary>
		/// Saves department n under parent.
		/// </summary>
		private void department(String n, String parent)
		{
			// The department is saved without an external id; only its place under the parent
			// matters to the ancestor lookups.
			new DepartmentSetServiceCache(cds_.url + "WSDepartmentSetImplService", "user", "pwd").saveDepartment(id(n), new Department { parentId = id(parent) });
		}

		private DocumentModelRepositoryServiceCache newRepository()
		{
			return new DocumentModelRepositoryServiceCache(cds_.url + "WSDocumentModelRepositoryImplService", "user", "pwd");
		}

		private static DocumentModel model(CodedValue worktype, String content)
		{
			// Every model gets the same speciality, so matching in these tests rests on the
			// worktype alone.
			return new DocumentModel { worktype = worktype, speciality = new CodedValue { code = "CAR", codeSystem = "Speciality" }, content = content };
		}

		[Fact]
		public void writtenFormModelsAreInstalledRetrievedAlsoFromAParentAndApplied()
		{
			department("301~Department", "300~Facility");
			// 302 sits under 301, which sits under facility 300.
			department("302~Department", "301~Department");
			WrittenFormModelServiceCache models = new WrittenFormModelServiceCache(cds_.url + "WSWrittenFormModelServiceImplService", "user", "pwd");
			models.installWrittenFormModel(id("301~Department"), "two=2\nthree=3");
			Assert.Equal("two=2\nthree=3", models.retrieveWrittenFormModel(id("301~Department")));
			// The model installed on 301 is not found on 302 directly, only through the
			// hierarchical lookup, which reaches the parent.
			Assert.Null(models.retrieveWrittenFormModel(id("302~Department")));
			Assert.Equal("two=2\nthree=3", models.retrieveHierarchicalWrittenFormModel(id("302~Department")));
			// With null as extra rules, the model inherited from 301 turns two into 2 and three
			// into 3 in each line, and the lines come back joined by a newline.
			Assert.Equal("take 2 tablets\nfor 3 days", models.apply(id("302~Department"), new[] { "take two tablets", "for three days" }, null));
			// The rule passed in for two wins over the inherited one, giving II rather than 2.
			Assert.Equal("take II tablets", models.apply(id("302~Department"), new[] { "take two tablets" }, "two=II"));
		}

		[Fact]
		public void jobsAreSavedStartedListedEditedFinalizedAndCancelled()
		{
			JobControlCache jobs = new JobControlCache(cds_.url + "WSJobControlImplService", "user", "pwd");
			ObjectId author = id("400~UserAccount");
			JobStatus first = jobs.saveJob(new Job { author = author });
			JobStatus second = jobs.saveJobEnriched(new Job { author = author }, new CdsDocument { content = "dictated" });
			jobs.startJob(second.objectId);
			// A window of one hour on either side of now catches the jobs just saved.
			TimeInterval today = new TimeInterval { start = DateTime.Now.AddHours(-1), end = DateTime.Now.AddHours(1) };
			// Only the started job is in state 1; the first saved job stays in state 0.
			Assert.Equal(new[] { second.objectId }, jobs.listJobsMultipleStates(today, new[] { 1 }, new[] { author }, 10).Select(s => s.objectId));
			// Asking for states 0 and 1 returns both jobs, in the order they were saved.
			Assert.Equal(new[] { first.objectId, second.objectId }, jobs.getJobsMultipleStates(today, new[] { 0, 1 }, new[] { author }, 10).Select(j => j.objectId));
			Assert.Equal(author, jobs.getJob(first.objectId).author);
			Assert.Equal(1, jobs.getStatus(second.objectId).state);
			jobs.saveEditedDocument(second.objectId, new CdsDocument { content = "typed" });
			// The editing document holds the dictated document saved with the job, followed by the
			// typed one.
			Assert.Equal(new[] { "dictated", "typed" }, jobs.getEditingDocument(second.objectId, author).documents.Select(d => d.content));
			jobs.finalizeJob(second.objectId);
			jobs.cancelJob(first.objectId);
			// After finalizing and cancelling, the states read 2 and 3.
			Assert.Equal(new[] { 2, 3 }, new[] { jobs.getStatus(second.objectId).state, jobs.getStatus(first.objectId).state });
			Assert.NotEmpty(jobs.getServiceVersion());
		}

		[Fact]
		public void aJobNotInProgressRefusesAnEditedDocumentAndAFailingServerListsNoJobs()
		{
			JobControlCache jobs = new JobControlCache(cds_.url + "WSJobControlImplService", "user", "pwd");
			JobStatus job = jobs.saveJob(new Job { author = id("410~UserAccount") });
			// The job was never started, so saving an edited document throws with a message
			// containing "not in progress".
			Assert.Contains("not in progress", Assert.ThrowsAny<Exception>(() => jobs.saveEditedDocument(job.objectId, new CdsDocument())).Message);
			// A failing server makes the listing return null rather than throw.
			Assert.Null(new JobControlCache(cds_.url + "NoSuchService", "user", "pwd").listJobsMultipleStates(null, new[] { 0 }, null, 10));
		}

		[Fact]
		public void documentModelsArePersistedListedMatchedLoggedAndDeleted()
		{
			department("501~Department", "500~Facility");
			department("502~Department", "501~Department");
			// The abbreviation saved on 501 later comes back from fetchAbbreviationMap in the form
			// code=displayName.
			new VocabularyCache(cds_.url + "WSVocabularyImplService", "user", "pwd").saveVocabularyEntries(id("501~Department"), "Abbreviation", new[] { new VocabularyEntry { code = "bp", displayName = "blood pressure" } });
			DocumentModelRepositoryServiceCache repository = newRepository();
			repository.persistModel(id("501~Department"), model(letter, "Dear"), "anna", "first draft");
			// The id from the second persist of the letter model is the one getMatchingModel is
			// expected to return.
			ObjectId letterModel = repository.persistModel(id("501~Department"), model(letter, "Dear colleague"), "anna", "second draft");
			repository.persistModel(id("502~Department"), model(report, "Findings"), "ben", "new");
			Assert.Equal(new[] { "RPT" }, repository.listWorktypes(id("502~Department")).Select(c => c.code));
			// listKnownWorktypes also reports LTR from parent 501, while listWorktypes gives only
			// RPT stored on 502 itself.
			Assert.Equal(new[] { "LTR", "RPT" }, repository.listKnownWorktypes(id("502~Department")).Select(c => c.code).OrderBy(c => c));
			Assert.Equal(letterModel, repository.getMatchingModel(id("501~Department"), letter, null).objectId);
			// getMatchingModel looks only at the department itself, while the complete variants
			// below reach the letter model on the parent.
			Assert.Null(repository.getMatchingModel(id("502~Department"), letter, null));
			Assert.Equal("Dear colleague", repository.getMatchingCompleteModel(id("502~Department"), letter, null).content);
			Assert.Equal(letterModel, repository.getMatchingCompleteModelParent(id("502~Department"), letter, null).objectId);
			Assert.Equal("bp=blood pressure", repository.fetchAbbreviationMap(id("501~Department")));
			// Each persist adds an "author: comment" line to the change log, in order.
			Assert.Equal("anna: first draft\nanna: second draft", repository.getChangeLogHistory(id("501~Department"), letter, null));
			repository.deleteModel(letterModel);
			Assert.Empty(repository.listWorktypes(id("501~Department")));
			repository.deleteModels(id("502~Department"), report, null);
			Assert.Empty(repository.listWorktypes(id("502~Department")));
		}

		[Fact]
		public void withDMLogOnTheReturnedModelIsTraced()
		{
			ObjectId dm = newRepository().persistModel(id("510~Department"), model(report, "Findings"), "ben", "new");
			StringWriter trace = new StringWriter();
			TextWriterTraceListener listener = new TextWriterTraceListener(trace);
			Trace.Listeners.Add(listener);
			try
			{
				newRepository().getMatchingModel(id("510~Department"), report, null);
			}
			finally
			{
				// The listener is removed in finally, so later tests do not keep writing into this
				// StringWriter even if the call throws.
				Trace.Listeners.Remove(listener);
			}
			Assert.Contains(">>>>DocumentModelRepositoryServiceCache.getMatchingModel: ", trace.ToString());
			// The traced return names the object id of the model just persisted.
			Assert.Contains("****DMLog: RETURN oid = " + dm.extension, trace.ToString());
		}

		[Fact]
		public void vocabularyEntriesAreSavedAndReadLocallyAndFromAncestors()
		{
			department("601~Department", "600~Facility");
			VocabularyCache vocabulary = new VocabularyCache(cds_.url + "WSVocabularyImplService", "user", "pwd");
			vocabulary.saveVocabularyEntries(id("600~Facility"), "Drugs", new[] { new VocabularyEntry { code = "asp", displayName = "aspirin" } });
			vocabulary.saveVocabularyEntries(id("601~Department"), "Drugs", new[] { new VocabularyEntry { code = "ibu", displayName = "ibuprofen" } });
			// getContent and getCodedValuesLocal see only the department's own entry, while
			// getCodedValues adds the facility's entry after it.
			Assert.Equal("ibuprofen", Assert.Single(vocabulary.getContent(id("601~Department"), "Drugs")).displayName);
			Assert.Equal(new[] { "ibu" }, vocabulary.getCodedValuesLocal(id("601~Department"), "Drugs").Select(c => c.code));
			Assert.Equal(new[] { "ibu", "asp" }, vocabulary.getCodedValues(id("601~Department"), "Drugs").Select(c => c.code));
			// Lookup by code on the facility returns the full entry with its display name.
			Assert.Equal("aspirin", vocabulary.getVocabularyEntry(id("600~Facility"), new SimpleCode { code = "asp" }).displayName);
		}
	}
}
