/*
 * Checks that Setting and CurrentTask persist under data/: a saved setting reloads with its
 * password and Ak restored, though neither appears as plain text in the file, and a saved task
 * reloads until CurrentTask.Delete removes it.
 */
using System;
using System.IO;
using BrilaRa.Data;
using Xunit;

namespace BrilaRa.Tests
{
    [Collection("StandIn")]
    public class StorageTests
    {
        [Fact]
        public void SettingSavedAtLoginFillsTheNextStart()
        {
            File.Delete("data/settings.config");
            Assert.Null(Setting.Load());

            new Setting { Username = "存储 测试", Password = "secret-pw", IsAppSecret = true, Ak = StandIn.AppSecret }.Save();

            var text = File.ReadAllText("data/settings.config");
            Assert.DoesNotContain("secret-pw", text);
            Assert.DoesNotContain(StandIn.AppSecret, text);
            Assert.True(Directory.Exists("data/存储 测试"));
            var loaded = Setting.Load();
            Assert.Equal("存储 测试", loaded.Username);
            Assert.Equal("secret-pw", loaded.Password);
            Assert.True(loaded.IsAppSecret);
            Assert.Equal(StandIn.AppSecret, loaded.Ak);
        }

        [Fact]
        public void TaskIsKeptUntilCancelled()
        {
            // Saving the setting creates this user's folder under data/, as the first test checks,
            // before the task is saved.
            AppContext.Setting = new Setting { Username = "任务 测试", Password = "p", Ak = "a" };
            AppContext.Setting.Save();
            // Success 60 plus Error 5 gives the 65 done of Total 100 in the progress text.
            new CurrentTask { TemplateName = "活动", TemplateJson = "{}", StartedTime = DateTime.Now, TagId = -1, Success = 60, Error = 5, Total = 100, Threads = 3 }.Save();

            var task = CurrentTask.LoadLast();
            Assert.Equal("活动", task.TemplateName);
            Assert.Equal("65/100（失败：5）", task.GetProgressText());

            CurrentTask.Delete();
            Assert.Null(CurrentTask.LoadLast());
        }
    }
}
