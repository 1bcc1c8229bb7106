/*
 * Exercises the converting code against list and form files kept under a temporary
 * SHAREPOINT_SITES folder: the task list is read, run and updated, InfoPath processing
 * instructions are read and rewritten, and Retry is checked for repeating and giving up. Each test
 * instance points the process-wide environment variable at its own folder, which is why parallel
 * test runs are turned off.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Prirador.InfoPath.CovertingApp.Converting;
using Prirador.InfoPath.CovertingApp.Helper;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ConvertingTests
{
    /// <summary>
    /// xUnit builds a new instance per test, so every test gets a fresh folder.
    /// </summary>
    private readonly string sites = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    public ConvertingTests()
    {
        Environment.SetEnvironmentVariable("SHAREPOINT_SITES", sites);
    }

    private string WriteTasksList(params XElement[] items)
    {
        string lists = Path.Combine(sites, "ca", "Lists");
        Directory.CreateDirectory(lists);
        string path = Path.Combine(lists, "Prirador Converting List.xml");
        new XElement("List",
            new[] { "SourceURL", "DestinationURL", "AdditionalInfo", "LogInfo" }.Select(name => new XElement("Field", new XAttribute("Name", name))),
            items).Save(path);
        return path;
    }

    // The converting run as MainWindow.RunConverting joins ConvertTasksList and ConvertTask.
    private static void RunConverting(ConvertTasksList convertTasksList)
    {
        // A task leaves the list only when Execute returns; on an exception its text is written to
        // that task, which stays.
        foreach (var task in convertTasksList.GetTasks())
        {
            try
            {
                task.Execute();
                convertTasksList.RemoveTask(task);
            }
            catch (Exception ex)
            {
                convertTasksList.WriteException(task, ex.ToString());
            }
        }
    }

    [Fact]
    public void ConvertingRunLogsFailedTasksAndRemovesSettledOnes()
    {
        // Two copies of one form, with and without a UTF-8 byte order mark, both naming a template
        // that does not exist, so each task is expected to fail on it.
        Directory.CreateDirectory(Path.Combine(sites, "forms", "Forms"));
        string form = "<?xml version=\"1.0\"?><?mso-infoPathSolution name=\"urn:old\" href=\"http://forms/Templates/missing.xsn\" ?><my:form xmlns:my=\"urn:my\"/>";
        System.IO.File.WriteAllText(Path.Combine(sites, "forms", "Forms", "with template.xml"), form, new UTF8Encoding(true));
        System.IO.File.WriteAllText(Path.Combine(sites, "forms", "Forms", "no bom.xml"), form, new UTF8Encoding(false));
        // Items are written as IDs 1, 2, 4, 3 so the assertions below show GetTasks keeps file
        // order instead of sorting.
        string listPath = WriteTasksList(
            new XElement("Item", new XAttribute("ID", 1), new XAttribute("SourceURL", "http://forms/Forms/absent.xml"),
                new XAttribute("DestinationURL", "http://forms/Out/absent.pdf"), new XAttribute("AdditionalInfo", "Print")),
            new XElement("Item", new XAttribute("ID", 2), new XAttribute("SourceURL", "http://forms/Forms/with%20template.xml"),
                new XAttribute("DestinationURL", "http://forms/Out/t.pdf")),
            new XElement("Item", new XAttribute("ID", 4), new XAttribute("SourceURL", "http://forms/Forms/no%20bom.xml"),
                new XAttribute("DestinationURL", "http://forms/Out/n.pdf")),
            new XElement("Item", new XAttribute("ID", 3), new XAttribute("SourceURL", "http://forms/Forms/done.xml"),
                new XAttribute("LogInfo", "failed before")));
        var convertTasksList = new ConvertTasksList("http://ca:2013/", "DOMAIN", "user", "secret");

        var tasks = convertTasksList.GetTasks();
        Assert.Equal(new[] { 1, 2, 4, 3 }, tasks.Select(task => task.ID));
        Assert.Equal("http://forms/Out/absent.pdf", tasks[0].DestinationURL);
        Assert.Equal("Print", tasks[0].ViewName);
        // With no AdditionalInfo attribute the view name is an empty string, not null.
        Assert.Equal(string.Empty, tasks[1].ViewName);
        Assert.Equal("failed before", tasks[3].LogInfo);

        RunConverting(convertTasksList);

        // Reading the file directly shows the queued writes were executed: item 3, which already
        // held LogInfo, is expected gone, while the three failures stay with their messages.
        var items = XDocument.Load(listPath).Root.Elements("Item").ToList();
        Assert.Equal(new[] { "1", "2", "4" }, items.Select(item => item.Attribute("ID").Value));
        Assert.Contains("absent.xml", items[0].Attribute("LogInfo").Value);
        Assert.Contains("missing.xsn", items[1].Attribute("LogInfo").Value);
        Assert.Contains("missing.xsn", items[2].Attribute("LogInfo").Value);
    }

    [Fact]
    public void MissingTasksListGivesSharePointsMessage()
    {
        // No list file was written, so reading the list throws.
        var convertTasksList = new ConvertTasksList("http://ca:2013/", "DOMAIN", "user", "secret");

        var ex = Assert.ThrowsAny<Exception>(() => convertTasksList.GetTasks());
        Assert.Contains("List 'Prirador Converting List' does not exist at site with URL", ex.Message);
    }

    [Fact]
    public void TasksListNeedsEveryConnectValue()
    {
        // An empty URL is refused at construction, with the value's label as ParamName.
        var ex = Assert.Throws<ArgumentException>(() => new ConvertTasksList("", "DOMAIN", "user", "secret"));
        Assert.Equal("Central Admin Site URL", ex.ParamName);
    }

    [Fact]
    public void InfoPathUtilsReadAndRewriteTheSolutionInstruction()
    {
        var form = new XmlDocument();
        form.LoadXml("<?mso-infoPathSolution solutionVersion=\"1.0\" name=\"urn:old\" href=\"http://forms/Templates/a.xsn\" ?><my:form xmlns:my=\"urn:my\"/>");

        Assert.Equal("http://forms/Templates/a.xsn", InfoPathUtils.GetInfoPathTemplate(form));

        string template = Path.Combine(Path.GetTempPath(), "b.xsn");
        // A local path is written to href as its file URI, which the next read returns.
        InfoPathUtils.SetInfoPathTemplate(template, form);
        InfoPathUtils.SetInfoPathFormName("urn:new", form);

        Assert.Equal(new Uri(template).AbsoluteUri, InfoPathUtils.GetInfoPathTemplate(form));
        // Only name and href change; solutionVersion, attribute order and the trailing space stay
        // as they were.
        Assert.Equal("solutionVersion=\"1.0\" name=\"urn:new\" href=\"" + new Uri(template).AbsoluteUri + "\" ", form.FirstChild.Value);
    }

    [Fact]
    public void RetryRepeatsUntilSuccessThenGivesUpWithEveryError()
    {
        int calls = 0;
        // The first two calls throw and the third returns 3, so without an attempt count Retry.Do
        // tries at least three times; a zero delay keeps the test quick.
        Assert.Equal(3, Retry.Do(() => ++calls < 3 ? throw new InvalidOperationException() : calls, TimeSpan.Zero));

        calls = 0;
        // With four attempts all failing, it gives up after the fourth and keeps every error in
        // one AggregateException.
        var ex = Assert.Throws<AggregateException>(() => Retry.Do(() => { ++calls; throw new InvalidOperationException(); }, TimeSpan.Zero, 4));
        Assert.Equal(4, calls);
        Assert.Equal(4, ex.InnerExceptions.Count);
    }
}
