/*
 * Builds the main menu and the level from code and registers both builders by name with
 * SceneManager, so Register must run before the first LoadScene. Each builder only creates objects
 * and sets the fields their scripts read. LoadScene first destroys the old unkept root objects,
 * then builds, and runs Awake on the new scripts only after the builder returns, so every field
 * set here is in place by Awake. Both scenes end with their own button sounds and event system,
 * and both mute buttons share one pair of icon sprites.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// The host's part: the main menu and the level built in code, with their fields set as the editor would and
/// blank placeholder art, registered by name with the stand-in's SceneManager.
/// </summary>
public static class Scenes
{

    /// <summary>
    /// Used as the level's builder key and as the name of the menu's level button. Once the level
    /// is loaded it is also the active scene name, which ScoreManager records the score under.
    /// </summary>
    public const string Level = "Level1";

    /// <summary>
    /// One pair of icons serves both scenes' mute buttons; as static fields, the same two instances
    /// survive scene loads.
    /// </summary>
    private static Sprite iconMuted = new Sprite();
    private static Sprite iconUnmuted = new Sprite();

    /// <summary>
    /// Registering again replaces the builders. A name that was never registered makes LoadScene
    /// throw on the dictionary lookup.
    /// </summary>
    public static void Register() {
        SceneManager.builders["MainMenu"] = MainMenuScene;
        SceneManager.builders[Level] = LevelScene;
    }

    private static void MainMenuScene() {
        // Made before the menu, so the menu's hold at 0 comes after the timeline's own step in a frame.
        GameObject tutorial = new GameObject("Tutorial");
        tutorial.AddComponent<PlayableDirector>();
        GameObject menuObject = new GameObject("Menu");
        menuObject.AddComponent<MainMenu>().tutorialTimeline = tutorial;
        // Child nests each name under the given parent, giving Menu/Main/Play,
        // Menu/LevelSelection/Level1 and Menu/BandSelection/Band4 and Band6, each button with its
        // own ButtonSound.
        Child("Play", Child("Main", menuObject)).AddComponent<ButtonSound>();
        Child(Level, Child("LevelSelection", menuObject)).AddComponent<ButtonSound>();
        GameObject bandSelection = Child("BandSelection", menuObject);
        Child("Band4", bandSelection).AddComponent<ButtonSound>();
        Child("Band6", bandSelection).AddComponent<ButtonSound>();

        // These are root objects, so their Awake can mark them kept. LoadScene then spares them
        // when the level replaces the menu, while the menu's other objects are destroyed.
        new GameObject("BandMemberCountPersist").AddComponent<BandMemberCountPersist>();
        new GameObject("MutePersister").AddComponent<MutePersister>();

        GameObject music = new GameObject("Music");
        music.AddComponent<AudioSource>().clip = new AudioClip();
        MuteButtonTogglerAudioSource muteButton = IconButton().AddComponent<MuteButtonTogglerAudioSource>();
        muteButton.musicObject = music;
        muteButton.iconMuted = iconMuted;
        muteButton.iconUnmuted = iconUnmuted;

        ButtonSoundsAndEvents();
    }

    private static void LevelScene() {
        GameManager gameManager = new GameObject("GameManager").AddComponent<GameManager>();
        gameManager.scoreUI = new GameObject("Score");
        // The text sits on the Score object itself, so ScoreManager's Awake finds it through
        // GetComponentInChildren before looking at any child.
        gameManager.scoreUI.AddComponent<TextMeshProUGUI>();
        gameManager.scoreUI.AddComponent<ScoreManager>();
        gameManager.pauseUI = new GameObject("Pause");
        gameManager.gameOverUI = new GameObject("GameOver");
        gameManager.winnerUI = new GameObject("Winner");
        gameManager.winnerText = Child("Text", gameManager.winnerUI).AddComponent<TextMeshProUGUI>();
        // The three screens start inactive. The host's frame loop stops as soon as the winner or
        // game-over object becomes active, and scripts under an inactive object are skipped by the
        // frame loop.
        gameManager.pauseUI.SetActive(false);
        gameManager.gameOverUI.SetActive(false);
        gameManager.winnerUI.SetActive(false);

        MusicMixer musicMixer = new GameObject("MusicMixer").AddComponent<MusicMixer>();
        musicMixer.playOnStart = true;
        musicMixer.tracks = new AudioClip[5];
        for (int i = 0; i < musicMixer.tracks.Length; i++) {
            musicMixer.tracks[i] = new AudioClip();
        }

        // The rig runs along the street (+z), with the camera 20 above it looking straight down.
        GameObject rig = new GameObject("CameraRig");
        // The frame loop moves each non-kinematic Rigidbody by velocity times deltaTime, so the
        // rig moves only through the velocity its scripts set.
        rig.AddComponent<Rigidbody>();
        CameraDirector cameraDirector = rig.AddComponent<CameraDirector>();
        // There are three route points along +z, at 0, 40 and 70. The three slow arrays hold one
        // entry each: a point at z 20 with radius 5 and factor 0.5.
        cameraDirector.route = new Vector3[] { new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 40f), new Vector3(0f, 0f, 70f) };
        cameraDirector.slowPoints = new Vector3[] { new Vector3(0f, 0f, 20f) };
        cameraDirector.slowRadiuses = new float[] { 5f };
        cameraDirector.slowFactors = new float[] { 0.5f };
        GameObject cameraObject = Child("Camera", rig);
        cameraObject.AddComponent<Camera>();
        // Euler(90, 0, 0) turns the camera's forward (0, 0, 1) into (0, -1, 0), so the camera
        // looks straight down.
        cameraObject.transform.rotation = Quaternion.Euler(90f, 0f, 0f);

        // The band of 4 has two musicians marching along; the band of 6 waits to be steered.
        Musician("BM4 BrassHi", BandMemberManager.BandMemberType.BrassHi, -4f, -2f, true);
        Musician("BM4 BrassLow", BandMemberManager.BandMemberType.BrassLow, 4f, -2f, true);
        Musician("BM4 Kicks", BandMemberManager.BandMemberType.Kicks, -8f, 4f, false);
        Musician("BM4 Snares", BandMemberManager.BandMemberType.Snares, 8f, 4f, false);
        Musician("BM6 BrassHi", BandMemberManager.BandMemberType.BrassHi, -6f, -3f, false);
        Musician("BM6 BrassLow", BandMemberManager.BandMemberType.BrassLow, 6f, -3f, false);
        Musician("BM6 Kicks", BandMemberManager.BandMemberType.Kicks, -3f, 0f, false);
        Musician("BM6 Snares 1", BandMemberManager.BandMemberType.Snares, 3f, 0f, false);
        Musician("BM6 Snares 2", BandMemberManager.BandMemberType.Snares, -6f, 3f, false);
        Musician("BM6 Cymbals", BandMemberManager.BandMemberType.Cymbals, 6f, 3f, false);

        // At z 30 the hazard lies on the route between the points at 0 and 40, past the slow point
        // at 20.
        GameObject hazard = new GameObject("Hazard");
        hazard.AddComponent<BoxCollider>();
        hazard.AddComponent<BandMemberKillerCollider>().active = true;
        hazard.transform.position = new Vector3(0f, 0f, 30f);

        MuteButtonToggler muteButton = IconButton().AddComponent<MuteButtonToggler>();
        muteButton.iconMuted = iconMuted;
        muteButton.iconUnmuted = iconUnmuted;

        ButtonSoundsAndEvents();
    }

    /// <summary>
    /// Builds one musician at (x, 0, z): a root with a Rigidbody and a disabled collider, plus
    /// children for the mesh slot, the five type meshes, the selection ring and the line.
    /// </summary>
    private static void Musician(string name, BandMemberManager.BandMemberType type, float x, float z, bool walks) {
        GameObject musician = new GameObject(name);
        musician.AddComponent<Rigidbody>();
        musician.AddComponent<BoxCollider>().enabled = false;
        BandMemberManager member = musician.AddComponent<BandMemberManager>();
        member.bandMemberType = type;
        member.startWalkingOnAwake = walks;
        member.moveSpeed = 7f;
        member.meshRenderer = Child("Mesh", musician);
        member.meshList = new GameObject[5];
        for (int i = 0; i < member.meshList.Length; i++) {
            // Each name comes from casting i to BandMemberType, so entry i is named after the enum
            // member whose value is i.
            member.meshList[i] = Child("Mesh " + (BandMemberManager.BandMemberType)i, musician);
            member.meshList[i].AddComponent<Renderer>();
            member.meshList[i].AddComponent<BoxCollider>().enabled = false;
            // All five start inactive, so neither FindObjectsOfType nor GetComponentInChildren
            // reaches their Renderers until a script activates one.
            member.meshList[i].SetActive(false);
        }
        member.selectedCylinder = Child("Ring", musician);
        member.selectedCylinder.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        Child("Line", musician).AddComponent<LineRenderer>();
        // This must stay last. The children were made and parented while everything sat at the
        // origin, so their local offset is zero and they follow the root to (x, 0, z). Moving the
        // root first would leave them at the origin, at local offset (-x, 0, -z).
        musician.transform.position = new Vector3(x, 0f, z);
    }

    /// <summary>
    /// The button itself has no Image and Icon is added before Shadow, so
    /// GetComponentInChildren&lt;Image&gt; from the button returns Icon's.
    /// </summary>
    private static GameObject IconButton() {
        GameObject button = new GameObject("MuteButton");
        button.AddComponent<ButtonSound>();
        Child("Icon", button).AddComponent<Image>();
        Child("Shadow", button).AddComponent<Image>();
        return button;
    }

    /// <summary>
    /// Each scene makes its own pair, because loading destroys the previous scene's unkept roots.
    /// The newest EventSystem's Awake sets EventSystem.current.
    /// </summary>
    private static void ButtonSoundsAndEvents() {
        GameObject sounds = new GameObject("ButtonSounds");
        sounds.AddComponent<AudioSource>();
        ButtonSoundsPlayer player = sounds.AddComponent<ButtonSoundsPlayer>();
        player.overSound = new AudioClip();
        player.clickSound = new AudioClip();
        new GameObject("EventSystem").AddComponent<EventSystem>();
    }

    /// <summary>
    /// The child is made at the world origin and SetParent keeps its world place, so its local
    /// position is the parent's position negated. Every caller here parents before moving the
    /// parent.
    /// </summary>
    private static GameObject Child(string name, GameObject parent) {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

}
