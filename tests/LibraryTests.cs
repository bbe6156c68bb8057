using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Fclp;
using Mustache;
using Xunit;

namespace IxdaRex.Tests
{
    // Stand-in level until 002 compiles; then ImageInfo.DisposeToolbox/OptionsFactory,
    // CommandLineOptions and AlertAction.RenderTemplate should carry these jobs instead.
    public class LibraryTests
    {
        [Fact]
        public void SqliteFileDatabaseRoundTripsParameterisedRows()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            var builder = new SQLiteConnectionStringBuilder { DataSource = path, Pooling = true };
            builder.JournalMode = SQLiteJournalModeEnum.Wal;
            builder.SyncMode = SynchronizationModes.Normal;
            try
            {
                using (var connection = new SQLiteConnection(builder.ToString(), true))
                {
                    connection.Open();
                    var create = connection.CreateCommand();
                    create.CommandText = "CREATE TABLE hosts (id INTEGER PRIMARY KEY, ip TEXT, hop INTEGER)";
                    create.ExecuteNonQuery();
                    using (var transaction = connection.BeginTransaction())
                    {
                        var insert = connection.CreateCommand();
                        insert.Transaction = transaction;
                        insert.CommandText = "INSERT INTO hosts (ip, hop) VALUES (@ip, @hop)";
                        var ip = insert.CreateParameter();
                        ip.ParameterName = "@ip";
                        ip.DbType = DbType.String;
                        insert.Parameters.Add(ip);
                        insert.Parameters.Add("@hop", DbType.Int32).Value = 3;
                        foreach (var value in new[] { "10.0.0.1", "x'); DROP TABLE hosts; --" })
                        {
                            ip.Value = value;
                            insert.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                    Assert.Equal(2, connection.LastInsertRowId);
                    var select = connection.CreateCommand();
                    select.CommandText = "SELECT id, hop FROM hosts WHERE ip = :ip";
                    select.Parameters.AddWithValue(":ip", "x'); DROP TABLE hosts; --");
                    using (SQLiteDataReader reader = select.ExecuteReader())
                    {
                        Assert.True(reader.Read());
                        Assert.Equal(2, reader.GetInt32(reader.GetOrdinal("id")));
                        Assert.Equal((byte)3, reader.GetByte(1));
                        Assert.False(reader.Read());
                    }
                }
            }
            finally
            {
                foreach (var file in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(path) + "*"))
                    File.Delete(file);
            }
        }

        class Options
        {
            public bool ServiceMode { get; set; }
            public bool LocalServiceMode { get; set; }
            public string InstallTarget { get; set; }
            public string HandleFrozenException { get; set; }
        }

        [Fact]
        public void CommandLineSwitchesParseCaseInsensitively()
        {
            var p = new FluentCommandLineParser<Options> { IsCaseSensitive = false };
            p.Setup(arg => arg.ServiceMode).As("ServiceMode").SetDefault(false);
            p.Setup(arg => arg.LocalServiceMode).As("LocalServiceMode").SetDefault(false);
            p.Setup(arg => arg.InstallTarget).As("InstallAsService");
            p.Setup(arg => arg.HandleFrozenException).As("HandleFrozenException").SetDefault(null);

            var result = p.Parse(new[] { "/usr/lib/IxdaRex.exe", "-psn_0_1234", "-installasservice", "/x", "--SERVICEMODE" });

            Assert.False(result.HasErrors);
            Assert.True(p.Object.ServiceMode);
            Assert.False(p.Object.LocalServiceMode);
            Assert.Equal("/x", p.Object.InstallTarget);
            Assert.True(p.Parse(new[] { "-HandleFrozenException" }).HasErrors);
        }

        class AttachTag : InlineTagDefinition
        {
            public readonly List<string> Seen = new List<string>();

            public AttachTag() : base("attach_data") { }

            protected override IEnumerable<TagParameter> GetParameters()
            {
                yield return new TagParameter("params") { IsRequired = false, DefaultValue = string.Empty };
            }

            public override void GetText(TextWriter writer, Dictionary<string, object> arguments, Scope context)
            {
                Seen.Add(arguments["params"].ToString());
                writer.Write("cid:data");
            }
        }

        [Fact]
        public void AlertTemplateRendersBlocksKeysAndInlineTags()
        {
            var tag = new AttachTag();
            var compiler = new FormatCompiler();
            compiler.RegisterTag(tag, true);
            var generator = compiler.Compile("{{#if RouteChanged}}{{#each Route}}{{Hop}}:{{Name}} {{/each}}{{#else}}same {{/if}}{{#each Latencies}}{{this}},{{/each}} {{Host.Name}}<img src=\"{{#attach_data '{of_last:\"60 seconds\"}'}}\">");
            generator.KeyFound += (s, e) => e.Substitute = e.Substitute.ToString().ToUpperInvariant();

            var source = new { RouteChanged = true, Route = new[] { new { Hop = 1, Name = "gw" } }, Latencies = new[] { 5, 7 }, Host = new { Name = "target" } };

            Assert.Equal("1:GW 5,7, TARGET<img src=\"cid:data\">", generator.Render(source));
            Assert.Equal(new[] { "{of_last:\"60 seconds\"}" }, tag.Seen);
            Assert.Throws<FormatException>(() => compiler.Compile("{{#each Route}}"));
        }
    }
}
