/*
 * Checks the services around play: options that survive a restart, the pause menu, cheat starts,
 * bug reports written as card files into a board folder, analytics events, Steam-backed saves and
 * stats, and the social links. Several tests point the game at folders under Folder through
 * environment variables. With sets such a variable for a body and restores it in finally.
 * Start(keepSaves: true) restarts while keeping what the previous run saved, so checks that depend
 * on saves come after an earlier Start.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;
using static Wunderdoktor.Tests.Game;

namespace Wunderdoktor.Tests
{
    public class ServiceTests
    {
        // Runs body with the environment variable set, then restores it.
        static void With(string variable, string value, Action body)
        {
            // The old value is null when the variable was unset, and setting null in finally
            // removes the variable again.
            string old = Environment.GetEnvironmentVariable(variable);
            Environment.SetEnvironmentVariable(variable, value);
            try { body(); }
            finally { Environment.SetEnvironmentVariable(variable, old); }
        }

        /// <summary>
        /// activeSelf reads the object's own active flag and ignores whether its parents are
        /// active.
        /// </summary>
        static bool Active(string name) { return Wunderdoktor.Host.Player.Find(name).activeSelf; }

        [Fact]
        public void OptionsSetVolumeResolutionAndFullscreenAndTheNextStartAppliesThem()
        {
            try
            {
                Start();
                Play("call system LoadOptionsMenu");
                // At the default 1920 x 1080 the dropdown offers four entries; index 0, chosen
                // below, is logged as 1280 x 720 windowed.
                Assert.Equal("1920 x 1080 px", Get<TMPro.TMP_Dropdown>("resolution-dropdown").captionText.text);
                Assert.Equal(4, Get<TMPro.TMP_Dropdown>("resolution-dropdown").options.Count);
                // A volume of 0.5 logs music at 0.375, that is 0.75 of the master value.
                Play("call volume-slider Choose 0.5", "call fullscreen-toggle Choose false", "call resolution-dropdown Choose 0", "wait 1");
                Assert.True(Logged("[audio] mixer=0.5"));
                Assert.True(Logged("[audio] music=0.375"));
                Assert.True(Logged("[screen] 1280 x 720 windowed"));

                // The screen is put back to fullscreen 1920 x 1080 before the restart. The
                // windowed 1280 x 720 and the master volume of 0.5 seen afterwards must therefore
                // come from the saved options.
                Screen.SetResolution(1920, 1080, true);
                Start(keepSaves: true);
                Assert.True(Logged("[screen] 1280 x 720 windowed"));
                Assert.Equal(0.5f, Get<MenuSystem>("system").masterVolume);
                Assert.False(Logged("[audio] mixer=0.8"));
            }
            finally { Screen.SetResolution(1920, 1080, true); }
        }

        [Fact]
        public void EscapePausesTheGameWithTheHandAndResumesWithTheToolAndBackToMenuReloads()
        {
            Start();
            // Escape on the main menu leaves the game unpaused; it pauses only once a game runs.
            Play("key escape", "wait 0.5");
            Assert.False(Get<MenuSystem>("system").GameIsPaused);

            NewGameAt();
            // While paused, time scale is 0 and the click on the glow button does not start the
            // treatment. The button keeps waiting until the second escape resumes and the next
            // click lands.
            Play("key escape", "click glow-button", "wait 1");
            Assert.True(Get<MenuSystem>("system").GameIsPaused);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(Active("ingame-menu"));
            Assert.True(Get<HealthManager>("system").glowButtonWaiting);
            Play("key escape", "click glow-button", "wait 3");
            Assert.Equal(1f, Time.timeScale);
            Assert.False(Get<HealthManager>("system").glowButtonWaiting);
            Assert.Equal("needle", Get<WunderTool>("system").currentTool);

            // During treatment an escape switches to the hand with clicking turned off, and the
            // next escape gives back the needle and clicking.
            Play("key escape");
            Assert.Equal("hand", Get<WunderTool>("system").currentTool);
            Assert.False(Get<WunderTool>("system").allowClicking);
            Play("key escape");
            Assert.Equal("needle", Get<WunderTool>("system").currentTool);
            Assert.True(Get<WunderTool>("system").allowClicking);

            // Going back to the main menu loads the main scene and resets the game state to init.
            Play("call system BackToMainMenu", "wait 1");
            Assert.True(Logged("[scene] load main"));
            Assert.True(Active("start-game-button"));
            Assert.Equal("init", Get<PatientManager>("system").gameState);
        }

        [Fact]
        public void CheatsStartAtTheChosenPatientWithoutAchievements()
        {
            Start();
            // The restart keeps the first run's saves and turns Steam on through the folder; a
            // cheat start at 1_2 then has achievements off, so none is logged.
            With("WUNDERDOKTOR_STEAM", Path.Combine(Folder, "steam"), () =>
            {
                Start(keepSaves: true);
                NewGameAt(1, 2);
                Assert.True(Logged("Patient: 1_2"));
                Assert.False(Get<SteamAchievements>("system").achievementsEnabled);
                Assert.False(Logged("[steam] achievement"));
            });
        }

        /// <summary>
        /// Returns the folder of one list of the bug report board under Folder/trello, creating it
        /// and any missing parents.
        /// </summary>
        static string Trello(string list)
        {
            string dir = Path.Combine(Folder, "trello", "Wunderdoktor Bug Reports", list);
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void ABugReportBecomesACardWithTheLogAndTheDailyCounterHolds()
        {
            Start();
            // Both lists exist, so landing in the non-Steam list shows that the list is chosen by
            // the lack of Steam, not by what is present.
            string nonSteam = Trello("Non-Steam Bugs");
            Trello("Steam Bugs");
            // The card takes this log from the save folder: it is copied next to the card, and no
            // output_log_br.txt copy is left in the save folder.
            File.WriteAllText(Path.Combine(Folder, "save", "output_log.txt"), "the log");
            With("WUNDERDOKTOR_TRELLO", Path.Combine(Folder, "trello"), () =>
            {
                Play("call bug-report InitBugReportMenu", "call bug-input Choose The bell is silent", "call bug-report SubmitBugCard", "wait 1");
                string card = Directory.GetFiles(nonSteam, "Report by Unknown at *.txt").Single();
                string text = File.ReadAllText(card);
                Assert.Contains("```\nThe bell is silent```", text);
                Assert.Contains("Username: Unknown\nSteam ID: Unknown SteamID", text);
                Assert.Contains("Current Act / Position: _\n", text);
                Assert.Equal("the log", File.ReadAllText(Path.Combine(nonSteam, "output_log.txt")));
                Assert.False(File.Exists(Path.Combine(Folder, "save", "output_log_br.txt")));
                Assert.True(Active("success-button"));
                // The daily counter starts at 6 and one report leaves 5. Of the six further
                // submissions only five make cards, taking the counter to 0. After that the menu
                // shows the error and hides submit.
                Assert.Equal(5, Get<SavegameSystem>("system").brC);

                for (int i = 0; i < 6; i++) Play("call bug-report SubmitBugCard");
                Assert.Equal(6, Directory.GetFiles(nonSteam, "Report by Unknown at *.txt").Length);
                Play("call bug-report InitBugReportMenu");
                Assert.True(Active("error-button"));
                Assert.False(Active("submit-button"));
            });

            // Restarting on the same day keeps the counter at 0.
            Start(keepSaves: true);
            Assert.Equal(0, Get<SavegameSystem>("system").brC);

            // The prefs file is a BinaryFormatter stream, and its stored day brD is moved one day
            // ahead, so the next start sees a different day and refills the counter to 6. For
            // example, Saturday (6) becomes (6 + 1) % 7 = 0, Sunday.
            string prefsFile = Path.Combine(Folder, "save-player-prefs.wds");
            var bf = new BinaryFormatter();
            SavegameSystem.PlayerPrefs prefs;
            using (FileStream f = File.OpenRead(prefsFile)) prefs = (SavegameSystem.PlayerPrefs)bf.Deserialize(f);
            prefs.brD = (DayOfWeek)(((int)DateTime.Today.DayOfWeek + 1) % 7);
            using (FileStream f = File.Create(prefsFile)) bf.Serialize(f, prefs);
            Start(keepSaves: true);
            Assert.Equal(6, Get<SavegameSystem>("system").brC);
        }

        [Fact]
        public void WithSteamTheReportGoesToTheSteamListAndWithoutABoardTheErrorShows()
        {
            Start();
            string steamList = Trello("Steam Bugs");
            Trello("Non-Steam Bugs");
            // With both variables set, the card goes to the Steam list and carries the persona
            // name and Steam ID.
            With("WUNDERDOKTOR_STEAM", Path.Combine(Folder, "steam"), () => With("WUNDERDOKTOR_TRELLO", Path.Combine(Folder, "trello"), () =>
            {
                Play("call bug-report SubmitBugCard");
                string text = File.ReadAllText(Directory.GetFiles(steamList).Single());
                Assert.Contains("Username: " + Steamworks.SteamFriends.GetPersonaName() + "\nSteam ID: " + Steamworks.SteamUser.GetSteamID(), text);
            }));

            // Outside With no board folder is set, so the board is not found, the error shows and
            // loading is hidden. The counter still went from 6 to 4, so the failed submission is
            // counted too.
            Play("call bug-report SubmitBugCard");
            Assert.True(Logged("[trello] board Wunderdoktor Bug Reports not found"));
            Assert.True(Active("error-button"));
            Assert.False(Active("loading-button"));
            Assert.Equal(4, Get<SavegameSystem>("system").brC);
        }

        [Fact]
        public void AnalyticsSendTheStatsAfterAMinuteAndThePlayerDeath()
        {
            Start();
            // Both baselines are taken before the game starts, so only the events sent from here
            // on are checked.
            int before = Analytics.events.Count, deaths = AnalyticsMachine.playerDeaths;
            NewGameAt();
            // Within 105 seconds two statsUpdate events are sent. The first comes after one minute
            // of play, with actAndPosition 101 at act 1, position 1 and the old death count. The
            // second comes at the patient's death, with the death count one higher.
            Play("click glow-button", "wait 105");
            var sent = Analytics.events.Skip(before).ToList();
            Assert.Equal(2, sent.Count);
            Assert.All(sent, e => Assert.Equal("statsUpdate", e.Key));
            Assert.Equal(101, sent[0].Value["actAndPosition"]);
            Assert.Equal(deaths, sent[0].Value["deaths"]);
            Assert.InRange((float)sent[0].Value["playtimeInMinutes"], 1f, 1.01f);
            Assert.Equal("1920 x 1080", sent[0].Value["screenRes"]);
            Assert.Equal(deaths + 1, sent[1].Value["deaths"]);
            Assert.Equal(1, sent[1].Value["act"]);
            Assert.Equal(1, sent[1].Value["position"]);
            Assert.True(Logged("[anim] patient 0 death"));
        }

        [Fact]
        public void SteamKeepsTheSavesAchievementsAndBunsAndWithoutItNothingComesFromThere()
        {
            Start();
            // While the variable is set, saves go to steam/remote and stats to steam/stats.txt.
            string steam = Path.Combine(Folder, "steam");
            With("WUNDERDOKTOR_STEAM", steam, () =>
            {
                Start(keepSaves: true);
                NewGameAt();
                Play("click glow-button", "wait 3");
                // Curing and letting the patient exit rings the bell stat, and one bun fed sets
                // the bun stat, giving the two lines in that order.
                Play(SutureFirstWound);
                Play("wait 8", "call system OneBunFed");
                Assert.True(File.Exists(Path.Combine(steam, "remote", "wd-session-savegame.wds")));
                Assert.True(File.Exists(Path.Combine(steam, "remote", "wd-scraps-savegame.wds")));
                Assert.Equal(new[] { "RING_THE_BELL=1", "COL_BUNS=1" }, File.ReadAllLines(Path.Combine(steam, "stats.txt")));

                // A plain Start inside the variable still finds the remote saves, so the play
                // button shows and the continue text names act 1, part 2.
                Start();
                Assert.True(Active("play-game-button"));
                Play("call system PlayGameButton");
                Assert.Contains("Act 1, Part 2", Get<TMPro.TextMeshProUGUI>("continue-button").text);
            });

            // Without the variable the start button shows and no line with the steam prefix is
            // logged.
            Start();
            Assert.True(Active("start-game-button"));
            Assert.False(Logged("[steam]"));
        }

        [Fact]
        public void SocialPotionsOpenTheirPages()
        {
            Start();
            // Four potions are used but only three URLs follow the count taken before: the
            // instagram potion adds none.
            int before = Application.openedURLs.Count;
            Play("call system SocialPotion instagram", "call system SocialPotion facebook", "call system SocialPotion twitter", "call system SocialPotion rallemex");
            Assert.Equal(new[] { "https://www.facebook.com/examplestudio/", "https://twitter.com/examplestudio", "http://www.examplestudio.example/" }, Application.openedURLs.Skip(before));
        }
    }
}
