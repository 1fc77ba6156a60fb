/*
 * Drives the game through its scenes frame by frame and checks the menu flow, dragging and losing
 * musicians, hazards, the camera rig's route and speed, pause, retry, the music mixer, shared
 * mute, button sounds and the score. Helpers load the main menu with mute cleared, start a level
 * with a chosen band size, advance fixed 1/60 s frames, read private fields by reflection and map
 * viewport points to the ground. Each test begins from Menu or StartLevel, so the scene, the mute
 * flag and Time.timeScale are reset before any assertion.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using TMPro;
using Xunit;
using Type = BandMemberManager.BandMemberType;

// One engine for the whole process: the tests of this class run one at a time, each from a fresh scene load.
public class GameTests
{

    /// <summary>
    /// Scene registration runs once per process, in the static constructor, before any test loads a
    /// scene.
    /// </summary>
    static GameTests() {
        Scenes.Register();
    }

    /// <summary>
    /// Each frame advances a fixed 1/60 s, so 60 frames are one second of game time; the timing
    /// asserts below (30 frames for half a second of walking, 60 then 40 frames around the grace
    /// period) rely on this.
    /// </summary>
    static void Frames(int count) {
        for (int i = 0; i < count; i++) {
            Engine.RunFrame(1f / 60f);
        }
    }

    static T Find<T>() where T : Object {
        // Returns the first active object of type T in the loaded scenes, or null if there is
        // none.
        return Object.FindObjectOfType<T>();
    }

    static T Private<T>(object owner, string field) {
        // Reads a non-public instance field by name; a misspelled name makes GetField return null,
        // so the call throws NullReferenceException, and a wrong T throws InvalidCastException.
        return (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
    }

    static MainMenu Menu() {
        // Restores timeScale to 1 because a test that pauses may leave time stopped, then clears
        // the shared mute flag and runs one frame before returning the menu.
        Time.timeScale = 1f;
        SceneManager.LoadScene("MainMenu");
        Find<MutePersister>().Set(false);
        Frames(1);
        return Find<MainMenu>();
    }

    static GameManager StartLevel(int bandCount) {
        MainMenu menu = Menu();
        // Picks the level on the menu, then loads it with bandCount musicians; the one frame lets
        // the level start before GameManager.instance is read.
        menu.SetLevelToLoad(Scenes.Level);
        menu.LoadLevel(bandCount);
        Frames(1);
        return GameManager.instance;
    }

    // The point on the street that shows at this place of the view.
    static Vector3 Ground(float viewportX, float viewportY) {
        // Casts a ray through the viewport point, scaled to pixels, and meets the plane y = 0 at t
        // = -origin.y / direction.y; for example origin y 20 and direction y -0.5 give t 40.
        // Values outside 0..1 give points off screen, which the loss tests use.
        Ray ray = Camera.main.ScreenPointToRay(new Vector3(viewportX * Camera.main.pixelWidth, viewportY * Camera.main.pixelHeight, 0f));
        return ray.origin + ray.direction * (-ray.origin.y / ray.direction.y);
    }

    [Fact]
    public void MenuSwitchesPanelsAndPlaysTheTutorialOnFirstEntryOnly() {
        MainMenu menu = Menu();
        PlayableDirector tutorial = menu.tutorialTimeline.GetComponent<PlayableDirector>();
        GameObject main = menu.transform.Find("Main").gameObject;
        GameObject levels = menu.transform.Find("LevelSelection").gameObject;
        GameObject bands = menu.transform.Find("BandSelection").gameObject;
        Assert.True(main.activeSelf && !levels.activeSelf && !bands.activeSelf);

        // Level selection starts the tutorial timeline; 30 frames of 1/60 s bring it to 0.5 s.
        menu.ShowLevelSelection();
        Frames(30);
        Assert.True(!main.activeSelf && levels.activeSelf && !bands.activeSelf);
        Assert.Equal(0.5, tutorial.time, 3);

        menu.SetLevelToLoad(Scenes.Level);
        Assert.True(!main.activeSelf && !levels.activeSelf && bands.activeSelf);
        // A second entry continues the timeline from 0.5 instead of starting again, while going
        // back to the main panel rewinds it to zero.
        menu.ShowLevelSelection();
        Frames(1);
        Assert.True(tutorial.time > 0.5);

        menu.ShowMain();
        Frames(1);
        Assert.True(main.activeSelf && !levels.activeSelf);
        Assert.Equal(0.0, tutorial.time);
    }

    [Fact]
    public void LoadLevelKeepsTheChosenBandAndSixIsTheDefault() {
        GameManager game = StartLevel(4);
        BandMemberManager[] band = Object.FindObjectsOfType<BandMemberManager>();
        Assert.Equal(4, band.Length);
        // Every member's name carries BM4 and its collider is on, so only the four-member band is
        // active; the score starts at the band size.
        Assert.All(band, member => Assert.True(member.gameObject.name.Contains("BM4") && member.GetComponent<BoxCollider>().enabled));
        Assert.Equal(4, game.scoreUI.GetComponent<ScoreManager>().GetPunteggioCorrente());

        // The menu's copy of the persister removes itself; without any the level uses six.
        SceneManager.LoadScene("MainMenu");
        Assert.Single(Object.FindObjectsOfType<BandMemberCountPersist>());
        Object.Destroy(Find<BandMemberCountPersist>().gameObject);
        SceneManager.LoadScene(Scenes.Level);
        Frames(1);
        Assert.Equal(6, Object.FindObjectsOfType<BandMemberManager>().Length);
    }

    [Fact]
    public void DraggingSendsAMusicianWalkingAndAClickStopsIt() {
        StartLevel(4);
        // A member that does not start walking on its own is chosen, so any walking seen later
        // comes from the drag.
        BandMemberManager member = Object.FindObjectsOfType<BandMemberManager>().First(m => !m.startWalkingOnAwake);
        GameObject musician = member.gameObject;
        Renderer mesh = member.meshRenderer.GetComponent<Renderer>();

        // With the pointer over UI, hovering is ignored and the tint stays white.
        EventSystem.current.pointerOverGameObject = true;
        musician.SendMessage("OnMouseEnter");
        EventSystem.current.pointerOverGameObject = false;
        Assert.Equal(Color.white, mesh.material.color);

        musician.SendMessage("OnMouseEnter");
        // Five frames let the tint turn gray and the selection ring grow past scale 1.
        Frames(5);
        Assert.Equal(Color.gray, mesh.material.color);
        float ringSize = member.selectedCylinder.transform.localScale.x;
        Assert.True(ringSize > 1f);

        Vector3 target = member.transform.position + new Vector3(5f, 0f, 0f);
        Vector3 viewport = Camera.main.WorldToViewportPoint(target);
        // The mouse is put at the screen pixel of a point 5 units along +x from the musician, so
        // the drag line's far end must land within 0.01 of that point.
        Input.mousePosition = new Vector3(viewport.x * Camera.main.pixelWidth, viewport.y * Camera.main.pixelHeight, 0f);
        Input.mouseButtons[0] = true;
        musician.SendMessage("OnMouseDown");
        musician.SendMessage("OnMouseDrag");
        LineRenderer line = member.GetComponentInChildren<LineRenderer>();
        Assert.Equal(2, line.positionCount);
        Assert.True(Vector3.Distance(target, line.positions[1]) < 0.01f);

        Input.mouseButtons[0] = false;
        musician.SendMessage("OnMouseUp");
        Vector3 start = member.transform.position;
        // After release the musician walks at moveSpeed; 30 frames are 0.5 s, so it moves
        // moveSpeed * 0.5 along +x (a speed of 4 gives 2 units), while the line clears and the
        // ring shrinks.
        Frames(30);
        Assert.Equal(0, line.positionCount);
        Assert.True(member.selectedCylinder.transform.localScale.x < ringSize);
        Assert.True(Vector3.Distance(start + new Vector3(member.moveSpeed * 0.5f, 0f, 0f), member.transform.position) < 0.01f);
        Vector3 bodyUp = member.transform.rotation * Vector3.up;
        // While walking, the mesh leans 12 degrees from the body's up axis, checked to within 1
        // degree.
        Assert.Equal(12f, Vector3.Angle(bodyUp, member.meshRenderer.transform.rotation * Vector3.up), 1);

        // A click stops the musician: its body turns kinematic with zero velocity.
        musician.SendMessage("OnMouseUpAsButton");
        Frames(1);
        Assert.True(member.GetComponent<Rigidbody>().isKinematic);
        Assert.Equal(0f, member.GetComponent<Rigidbody>().velocity.magnitude);
    }

    [Fact]
    public void OutOfViewMusiciansAreLostAfterTheGraceAndTheLastOneEndsTheGame() {
        GameManager game = StartLevel(6);
        MusicMixer mixer = Find<MusicMixer>();
        // The rig is made kinematic so the camera holds still and the viewport positions stay put
        // while frames run.
        Find<CameraDirector>().GetComponent<Rigidbody>().isKinematic = true;
        BandMemberManager[] band = Object.FindObjectsOfType<BandMemberManager>();
        BandMemberManager snare = band.First(m => m.bandMemberType == Type.Snares);

        // Viewport y 1.5 is above the view; the snare still exists after 60 frames (1 s) and is
        // gone after 40 more, so the grace ends between 1 s and about 1.67 s.
        snare.transform.position = Ground(0.5f, 1.5f);
        Frames(60);
        Assert.True(snare);
        Frames(40);
        Assert.False(snare);
        // Losing the snare halves its stem volume to 0.5 and drops the score from 6 to 5.
        Assert.Equal(0.5f, mixer.GetTrackVolume((int)Type.Snares));
        Assert.Equal(5, game.scoreUI.GetComponent<ScoreManager>().GetPunteggioCorrente());

        // The view keeps a 0.1 margin on every side.
        band[0].transform.position = Ground(0.5f, 1.05f);
        // Viewport y 1.05 and x -0.08 lie outside the view but within the margin, so those
        // musicians stay; y 1.15 lies beyond it.
        band[1].transform.position = Ground(-0.08f, 0.5f);
        band[2].transform.position = Ground(0.5f, 1.15f);
        Frames(1);
        Assert.True(band[0] && band[1]);
        Assert.False(band[2]);

        // Moving every remaining member far off screen ends the game as a loss, and all the
        // mixer's filters then hold the focused cutoff.
        foreach (BandMemberManager member in Object.FindObjectsOfType<BandMemberManager>()) {
            member.transform.position = Ground(2f, 2f);
        }
        Frames(1);
        Assert.True(game.gameOverUI.activeSelf && !game.winnerUI.activeSelf);
        Assert.All(Private<AudioLowPassFilter[]>(mixer, "audioLPF"), filter => Assert.Equal(mixer.focusedCutoff, filter.cutoffFrequency));
    }

    [Fact]
    public void AnActiveHazardFlingsTheMeshAwayAndKillsTheMusician() {
        GameManager game = StartLevel(4);
        BandMemberKillerCollider hazard = Find<BandMemberKillerCollider>();
        BandMemberManager[] band = Object.FindObjectsOfType<BandMemberManager>();
        // An inactive hazard ignores the trigger and the musician survives.
        hazard.active = false;
        hazard.gameObject.SendMessage("OnTriggerEnter", band[0].GetComponent<BoxCollider>());
        Assert.True(band[0]);

        hazard.active = true;
        GameObject mesh = band[0].meshRenderer;
        // With the hazard 1.5 units along -x of the musician, the mesh is flung along +x at
        // velocity x 3, and it keeps an enabled collider after the musician is destroyed.
        hazard.transform.position = band[0].transform.position - new Vector3(1.5f, 0f, 0f);
        hazard.gameObject.SendMessage("OnTriggerEnter", band[0].GetComponent<BoxCollider>());
        Assert.False(band[0]);
        Assert.True(mesh && mesh.GetComponent<BoxCollider>().enabled);
        Assert.Equal(3f, mesh.GetComponent<Rigidbody>().velocity.x, 3);

        // A collision with an active hazard kills too; losing two of four leaves a score of 2.
        hazard.gameObject.SendMessage("OnCollisionEnter", new Collision { gameObject = band[1].gameObject });
        Assert.False(band[1]);
        Assert.Equal(2, game.scoreUI.GetComponent<ScoreManager>().GetPunteggioCorrente());
    }

    [Fact]
    public void TheRouteEndIsAWinWithTheMusiciansLeft() {
        GameManager game = StartLevel(4);
        Rigidbody rig = Find<CameraDirector>().GetComponent<Rigidbody>();
        // Runs up to 1800 frames (30 s) until the win panel appears, then one frame more.
        for (int frame = 0; frame < 60 * 30 && !game.winnerUI.activeSelf; frame++) {
            Frames(1);
        }
        Frames(1);
        Assert.True(game.winnerUI.activeSelf && !game.gameOverUI.activeSelf);
        Assert.Equal("YOU MADE IT TILL THE END, WITH 2 MUSICIANS!", game.winnerText.text);
        // The rig stops exactly at (0, 20, 70) with zero velocity, and every remaining musician is
        // stopped as well.
        Assert.Equal(0f, Vector3.Distance(new Vector3(0f, 20f, 70f), rig.position));
        Assert.Equal(0f, rig.velocity.magnitude);
        Assert.All(Object.FindObjectsOfType<BandMemberManager>(), member => Assert.Equal(0f, member.GetComponent<Rigidbody>().velocity.magnitude));
    }

    [Fact]
    public void TheRigSlowsNearSlowPointsAndCorners() {
        StartLevel(4);
        Rigidbody rig = Find<CameraDirector>().GetComponent<Rigidbody>();
        // Places the rig at z on its route at height 20 and reads its speed after one frame.
        float SpeedAt(float z) {
            rig.position = new Vector3(0f, 20f, z);
            Frames(1);
            return rig.velocity.magnitude;
        }
        // Speeds of 10, 7.5 and 5 at z 8, 15 and 32 show the rig slowing as it nears slow points
        // and corners.
        Assert.Equal(10f, SpeedAt(8f), 3);
        Assert.Equal(7.5f, SpeedAt(15f), 3);
        Assert.Equal(5f, SpeedAt(32f), 3);

        // With lookTowardsDirection on, one frame turns the rig to face +z.
        Find<CameraDirector>().lookTowardsDirection = true;
        Frames(1);
        Assert.Equal(0f, Vector3.Distance(Vector3.forward, rig.transform.forward), 3);
    }

    [Fact]
    public void OnlyTheFirstEndCountsAndOneMusicianHasNoS() {
        GameManager game = StartLevel(4);
        game.scoreUI.GetComponent<ScoreManager>().SetPunteggioCorrente(1);
        // The win is kept: the later loss shows no game-over panel, and a score of 1 gives the
        // singular MUSICIAN.
        game.GameOver(true);
        game.GameOver(false);
        Assert.Equal("YOU MADE IT TILL THE END, WITH 1 MUSICIAN!", game.winnerText.text);
        Assert.False(game.gameOverUI.activeSelf);
    }

    [Fact]
    public void PauseFreezesTimeAndDucksTheMusicUntilResume() {
        GameManager game = StartLevel(6);
        MusicMixer mixer = Find<MusicMixer>();
        AudioSource[] stems = Private<AudioSource[]>(mixer, "audioSources");
        mixer.SetTrackVolume((int)Type.Snares, 0.5f);
        // Pressing P pauses; Time.time then stays where it was over ten more frames.
        Input.keysDown.Add(KeyCode.P);
        Frames(1);
        float pausedAt = Time.time;
        Frames(10);
        Assert.Equal(pausedAt, Time.time);
        Assert.True(game.pauseUI.activeSelf);
        // Pause ducks stems to three quarters of their level: the snare set to 0.5 reads 0.375,
        // and the kicks stem reads 0.75.
        Assert.Equal(0.375f, stems[(int)Type.Snares].volume, 3);
        Assert.Equal(0.75f, stems[(int)Type.Kicks].volume, 3);

        // Resume restores the snare's 0.5 set before pausing and lets time run again.
        game.Resume();
        Frames(1);
        Assert.True(Time.time > pausedAt);
        Assert.False(game.pauseUI.activeSelf);
        Assert.Equal(0.5f, stems[(int)Type.Snares].volume, 3);
    }

    [Fact]
    public void RetryReloadsTheLevelAndQuitGoesBackToTheMenu() {
        GameManager game = StartLevel(4);
        // Retry is called while paused, yet timeScale must be back at 1, with a new GameManager
        // and the same band of four.
        game.Pause();
        game.Retry();
        Frames(1);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(Scenes.Level, SceneManager.GetActiveScene().name);
        Assert.NotSame(game, GameManager.instance);
        Assert.Equal(4, Object.FindObjectsOfType<BandMemberManager>().Length);

        GameManager.instance.Quit();
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Find<MainMenu>().Quit();
        // Application.quitRequested records the menu's quit call.
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void MixerKeepsStemsAlignedAndFocusesAndMutesThem() {
        StartLevel(4);
        MusicMixer mixer = Find<MusicMixer>();
        AudioSource[] stems = Private<AudioSource[]>(mixer, "audioSources");
        AudioLowPassFilter[] filters = Private<AudioLowPassFilter[]>(mixer, "audioLPF");
        Assert.All(stems, stem => Assert.True(stem.isPlaying));
        // Stems 0 and 2 are pushed apart; after 61 frames every stem reads 44100, the value set on
        // stem 0.
        stems[0].timeSamples = 44100;
        stems[2].timeSamples = 500;
        Frames(61);
        Assert.All(stems, stem => Assert.Equal(44100, stem.timeSamples));

        // Focus(2) puts stem 2 at full volume and the others at half, and gives the others'
        // filters the focused cutoff while stem 2's differs.
        mixer.Focus(2);
        Assert.Equal(1f, stems[2].volume);
        Assert.Equal(0.5f, stems[0].volume);
        Assert.Equal(mixer.focusedCutoff, filters[0].cutoffFrequency);
        Assert.NotEqual(mixer.focusedCutoff, filters[2].cutoffFrequency);

        // Mute zeroes every stem and stores the muted state in MutePersister.
        mixer.Mute();
        Assert.All(stems, stem => Assert.Equal(0f, stem.volume));
        Assert.True(Find<MutePersister>().Get());
    }

    [Fact]
    public void LevelMuteButtonTogglesTheMixerAndItsIcon() {
        StartLevel(4);
        MuteButtonToggler button = Find<MuteButtonToggler>();
        Image icon = button.transform.Find("Icon").GetComponent<Image>();
        Image shadow = button.transform.Find("Shadow").GetComponent<Image>();
        // Each toggle flips the mixer's mute and swaps both the icon and the shadow sprite.
        button.Toggle();
        Assert.True(Find<MusicMixer>().IsMuted());
        Assert.True(icon.sprite == button.iconMuted && shadow.sprite == button.iconMuted);
        button.Toggle();
        Assert.False(Find<MusicMixer>().IsMuted());
        Assert.True(icon.sprite == button.iconUnmuted && shadow.sprite == button.iconUnmuted);
    }

    [Fact]
    public void MenuMuteIsSharedWithTheLevelAcrossSceneLoads() {
        MainMenu menu = Menu();
        MuteButtonTogglerAudioSource button = Find<MuteButtonTogglerAudioSource>();
        // Muting on the menu carries into the level's mixer and back into the menu's music source
        // on the next load.
        button.Toggle();
        Assert.True(button.musicObject.GetComponent<AudioSource>().mute);
        Assert.True(button.transform.Find("Icon").GetComponent<Image>().sprite == button.iconMuted);

        menu.SetLevelToLoad(Scenes.Level);
        menu.LoadLevel(4);
        Frames(1);
        Assert.True(Find<MusicMixer>().IsMuted());

        SceneManager.LoadScene("MainMenu");
        Frames(1);
        Assert.True(Find<MuteButtonTogglerAudioSource>().musicObject.GetComponent<AudioSource>().mute);
    }

    [Fact]
    public void ButtonsPlayTheOverAndClickSoundsUnlessSwitchedOff() {
        Menu();
        ButtonSound button = Find<ButtonSound>();
        ButtonSoundsPlayer player = Find<ButtonSoundsPlayer>();
        AudioSource source = player.GetComponent<AudioSource>();
        // Hover plays the over sound and press the click sound on the same source; with
        // soundOnOver off, hovering leaves the click clip in place.
        button.OnPointerEnter(new PointerEventData());
        Assert.True(source.clip == player.overSound && source.isPlaying);
        button.OnPointerDown(new PointerEventData());
        Assert.True(source.clip == player.clickSound);
        button.soundOnOver = false;
        button.OnPointerEnter(new PointerEventData());
        Assert.True(source.clip == player.clickSound);
    }

    [Fact]
    public void ScoreShowsTheMusiciansLeftAndIsRecordedAtTheEnd() {
        GameManager game = StartLevel(6);
        TextMeshProUGUI text = game.scoreUI.GetComponent<TextMeshProUGUI>();
        Assert.Equal("6", text.text);
        BandMemberManager member = Find<BandMemberManager>();
        // Killing one musician changes the text from 6 to 5; GameOver then stores 5 in PlayerPrefs
        // under the level's scene name.
        member.kill(member.transform.position);
        Assert.Equal("5", text.text);
        game.GameOver(false);
        Assert.Equal(5, PlayerPrefs.GetInt(Scenes.Level));
    }

}
