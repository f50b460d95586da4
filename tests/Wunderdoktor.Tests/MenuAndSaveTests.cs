/*
 * Tests the game database, the main menu and the save files. WUNDERDOKTOR_DATA is set to
 * Folder/save, and the saves appear beside it as Folder/save-….wds. Start(keepSaves: true) reuses
 * that folder, so a second start sees what the first wrote, while a plain Start begins with no
 * saves.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;
using static Wunderdoktor.Tests.Game;

namespace Wunderdoktor.Tests
{
    public class MenuAndSaveTests
    {
        [Fact]
        public void DatabaseLoadsAllFiveListsAndAMissingFileLogsTheError()
        {
            Start();
            DatabaseInit db = Get<DatabaseInit>("system");
            Assert.Contains("p1_1", db.allPatientAttributes);
            // p1_1's first info entry is the first name the first patient later shows.
            Assert.Equal("Hamlin", db.allPatientAttributesValues[db.allPatientAttributes.IndexOf("p1_1")].info[0]);
            Assert.Equal(5, db.allPatientSheetInfo.Count);
            Assert.Contains("s_patientdeath", db.allDialogueTriggers);
            Assert.Contains("1_1", db.allRecipeLists);
            Assert.False(Logged("GDE DATABASE ERROR"));

            // With gde_data.json moved away the start logs the database error; the finally moves
            // it back so later tests can load it even if the assertion fails.
            string data = Path.Combine(System.AppContext.BaseDirectory, "Resources", "gde_data.json");
            File.Move(data, data + ".away");
            try { Start(); Assert.True(Logged("GDE DATABASE ERROR")); }
            finally { File.Move(data + ".away", data); }
        }

        [Fact]
        public void MenuOffersStartWithoutASaveAndAppliesThePlayerPrefsNextTime()
        {
            Start();
            // A fresh folder has no save, so only the start button is active.
            Assert.True(Player("start-game-button"));
            Assert.False(Player("play-game-button"));
            Play("wait 1");
            // The player prefs are written within 1 s of the first start; the next start reads
            // them back and applies mixer 0.8 and 1920 x 1080.
            Assert.True(File.Exists(Folder + "/save-player-prefs.wds"));

            Start(keepSaves: true);
            Assert.True(Logged("[audio] mixer=0.8"));
            Assert.True(Logged("[screen] 1920 x 1080 fullscreen"));
        }

        /// <summary>
        /// Reports whether the named object is active; lines in this class that need the host's
        /// Player write its full name.
        /// </summary>
        static bool Player(string name) { return Wunderdoktor.Host.Player.Find(name).activeSelf; }

        [Fact]
        public void NewGameRunsTheTrainIntoTheFirstPatientAndLaterStartsOfferTheReachedActs()
        {
            Start();
            NewGameAt();
            // The first patient is 1_1, Hamlin Grubb of the honest race, and the sheet prints the
            // full name.
            Assert.True(Logged("[anim] train 100 game-start"));
            Assert.True(Logged("Patient: 1_1"));
            PatientManager pm = Get<PatientManager>("system");
            Assert.Equal("Hamlin", pm.currentFirstName);
            Assert.Equal("honest", pm.currentRace);
            Assert.True(Logged("[text] patient-sheet-text: <font=\"Forje-Bold SDF\">Hamlin Grubb</font>"));

            // After one game, only act 1 is offered as a start.
            Play("call system PlayGameButton");
            Assert.True(Wunderdoktor.Host.Player.Find("start-from-act-1").activeSelf);
            Assert.False(Wunderdoktor.Host.Player.Find("start-from-act-2").activeSelf);
        }

        [Fact]
        public void TheBellSavesTheSessionAndANewStartContinuesThere()
        {
            Start();
            NewGameAt();
            Play("click glow-button", "wait 3");
            Play(SutureFirstWound);
            Play("wait 8");
            // After the first patient is sutured and 8 s pass, both saves exist; the next start
            // offers Play and continues at act 1 part 2, patient 1_2.
            Assert.True(File.Exists(Folder + "/save-session-savegame.wds"));
            Assert.True(File.Exists(Folder + "/save-scraps-savegame.wds"));

            Start(keepSaves: true);
            Assert.True(Player("play-game-button"));
            Play("call system PlayGameButton");
            Assert.Contains("Act 1, Part 2", Get<TMPro.TextMeshProUGUI>("continue-button").text);
            Play("call system ContinueGame", "wait 10", "click bell", "wait 6");
            Assert.True(Logged("Patient: 1_2"));

            // a save file that holds another type than the savegame's is refused before that type is built
            using (FileStream f = File.Create(Folder + "/save-session-savegame.wds")) new BinaryFormatter().Serialize(f, new List<string> { "no savegame" });
            // Play reads the replaced save and logs the refusal.
            Play("call system PlayGameButton");
            Assert.True(Logged("SerializationException: Savegame holds a type it may not"));
        }

        [Fact]
        public void ContinueWithoutASaveStartsFromTheFirstPatient()
        {
            Start();
            // Without a session save, Continue still reaches patient 1_1.
            Play("call system ContinueGame", "wait 10", "click bell", "wait 6");
            Assert.True(Logged("Patient: 1_1"));
        }

        [Fact]
        public void DeletingTheSavesRemovesThemAndGoesBackToTheMenu()
        {
            Start();
            NewGameAt();
            Play("click glow-button", "wait 3");
            Play(SutureFirstWound);
            // DeleteSavegames removes the session save and reloads the main scene with its start
            // button.
            Play("wait 8", "call system DeleteSavegames", "wait 1");
            Assert.False(File.Exists(Folder + "/save-session-savegame.wds"));
            Assert.True(Logged("[scene] load main"));
            Assert.True(Player("start-game-button"));
        }
    }
}
