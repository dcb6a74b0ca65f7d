/*
 * Drives the end-of-round screen and a settings form: it stays hidden until GameManager raises
 * OnGameEnd or OnGameWin, then tints the background, fades both canvas groups in and loads the
 * current GameConfig into the input fields. Edits change only a local copy of the config, and the
 * restart button hides the UI, hands that copy to GameManager and restarts, so changed values
 * apply to the next round. The fields are created once in Start, and SetupSettings rebinds them
 * each time a screen is shown.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup backgroundCanvasGroup;
    [SerializeField]
    private CanvasGroup foregroundCanvasGroup;
    
    [SerializeField]
    private Button restartButton;
    [SerializeField]
    private Button quitButton;
    
    /// <summary>
    /// Local copy written by the settings fields; it is replaced from GameManager whenever a result
    /// screen opens.
    /// </summary>
    private GameConfig gameConfig;
    
    [SerializeField]
    private Transform settingsContent;
    [SerializeField]
    private GameObject settingsEntryPrefab;
    
    private TMP_InputField playerForwardSpeedInput;
    private TMP_InputField playerSideSpeedInput;
    private TMP_InputField initialDudeCountInput;
    private TMP_InputField minFloorLengthInput;
    private TMP_InputField maxFloorLengthInput;
    private TMP_InputField firstObstacleDistanceInput;
    private TMP_InputField obstacleEndSpacingInput;
    private TMP_InputField minObstacleDistanceInput;
    private TMP_InputField maxObstacleDistanceInput;
    private TMP_InputField leftObstaclePosInput;
    private TMP_InputField rightObstaclePosInput;
    private TMP_InputField minObstaclesPerGateInput;
    private TMP_InputField maxObstaclesPerGateInput;

    /// <summary>
    /// Tint given to the first Image under the background group on a win or a loss.
    /// </summary>
    [SerializeField]
    private Color winColor = Color.darkGreen, loseColor = Color.darkRed;

    private void OnEnable()
    {
        GameManager.OnGameEnd += ShowGameOverScreen;
        GameManager.OnGameWin += ShowGameWinScreen;
        
        // Config is applied before RestartGame because StartGame reads the fields SetConfig
        // writes.
        restartButton.onClick.AddListener(() =>
        {
            HideUI();
            GameManager.Instance.SetConfig(gameConfig);
            GameManager.Instance.RestartGame();
        });
        // Application.Quit has no effect when running inside the Unity Editor.
        quitButton.onClick.AddListener(Application.Quit);
    }
    
    private void OnDisable()
    {
        GameManager.OnGameEnd -= ShowGameOverScreen;
        GameManager.OnGameWin -= ShowGameWinScreen;
        
        // RemoveAllListeners also drops the anonymous restart handler, which cannot be removed by
        // reference.
        restartButton.onClick.RemoveAllListeners();
        quitButton.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Starts hidden, destroys any existing entries under settingsContent and builds one labelled
    /// field per setting. Only SetupSettings fills gameConfig from GameManager, so the values
    /// written here are the struct defaults and are overwritten when a screen opens.
    /// </summary>
    private void Start()
    {
        HideUI();
        
        foreach (Transform child in settingsContent)
        {
            Destroy(child.gameObject);
        }
        
        playerForwardSpeedInput = CreateSetting("Player Forward Speed");
        playerForwardSpeedInput.text = gameConfig.playerForwardSpeed.ToString();
        playerSideSpeedInput = CreateSetting("Player Side Speed");
        playerSideSpeedInput.text = gameConfig.playerSideSpeed.ToString();
        initialDudeCountInput = CreateSetting("Initial Dude Count");
        initialDudeCountInput.text = gameConfig.initialDudeCount.ToString();
        minFloorLengthInput = CreateSetting("Min Floor Length");
        minFloorLengthInput.text = gameConfig.minMaxFloorLength.x.ToString();
        maxFloorLengthInput = CreateSetting("Max Floor Length");
        maxFloorLengthInput.text = gameConfig.minMaxFloorLength.y.ToString();
        firstObstacleDistanceInput = CreateSetting("First Obstacle Distance");
        firstObstacleDistanceInput.text = gameConfig.firstObstacleDistance.ToString();
        obstacleEndSpacingInput = CreateSetting("Obstacle End Spacing");
        obstacleEndSpacingInput.text = gameConfig.obstacleEndSpacing.ToString();
        minObstacleDistanceInput = CreateSetting("Min Obstacle Distance");
        minObstacleDistanceInput.text = gameConfig.obstacleMinMaxDistance.x.ToString();
        maxObstacleDistanceInput = CreateSetting("Max Obstacle Distance");
        maxObstacleDistanceInput.text = gameConfig.obstacleMinMaxDistance.y.ToString();
        leftObstaclePosInput = CreateSetting("Left Obstacle Position");
        leftObstaclePosInput.text = gameConfig.obstacleLeftRightPos.x.ToString();
        rightObstaclePosInput = CreateSetting("Right Obstacle Position");
        rightObstaclePosInput.text = gameConfig.obstacleLeftRightPos.y.ToString();
        minObstaclesPerGateInput = CreateSetting("Min Obstacles per Gate");
        minObstaclesPerGateInput.text = gameConfig.minMaxObstaclesPerGate.x.ToString();
        maxObstaclesPerGateInput = CreateSetting("Max Obstacles per Gate");
        maxObstaclesPerGateInput.text = gameConfig.minMaxObstaclesPerGate.y.ToString();
    }

    /// <summary>
    /// GetComponentInChildren returns the first TMP_Text found, so in the entry prefab the label
    /// must be reached before the input field's own text children.
    /// </summary>
    private TMP_InputField CreateSetting(string label)
    {
        var setting = Instantiate(settingsEntryPrefab, settingsContent);
        setting.GetComponentInChildren<TMP_Text>().text = label;
        
        return setting.GetComponentInChildren<TMP_InputField>();
    }
    
    /// <summary>
    /// Hides both groups at once, without fading, and stops them taking clicks.
    /// </summary>
    private void HideUI()
    {
        backgroundCanvasGroup.alpha = 0f;
        foregroundCanvasGroup.alpha = 0f;
        backgroundCanvasGroup.interactable = false;
        backgroundCanvasGroup.blocksRaycasts = false;
        foregroundCanvasGroup.interactable = false;
        foregroundCanvasGroup.blocksRaycasts = false;
    }
    
    /// <summary>
    /// The foreground fades over 1.25 s against 1 s for the background, so the text finishes after
    /// its backdrop.
    /// </summary>
    private void ShowGameOverScreen()
    {
        Debug.Log("Game Over! Show Game Over UI.");
        backgroundCanvasGroup.GetComponentInChildren<Image>().color = loseColor;
        
        StartCoroutine(FadeCoroutine(backgroundCanvasGroup, 1f, 1f));
        StartCoroutine(FadeCoroutine(foregroundCanvasGroup, 1.25f, 1f));
        
        foregroundCanvasGroup.GetComponentInChildren<TMP_Text>().text = "Game Over!";
        
        SetupSettings();
    }
    
    /// <summary>
    /// Same flow as the game over screen, with the win colour and the surviving follower count in
    /// the text.
    /// </summary>
    private void ShowGameWinScreen(int finalDudeCount)
    {
        Debug.Log($"You Win! Final Dude Count: {finalDudeCount}. Show Game Win UI.");
        backgroundCanvasGroup.GetComponentInChildren<Image>().color = winColor;
        
        StartCoroutine(FadeCoroutine(backgroundCanvasGroup, 1f, 1f));
        StartCoroutine(FadeCoroutine(foregroundCanvasGroup, 1.25f, 1f));
        
        foregroundCanvasGroup.GetComponentInChildren<TMP_Text>().text = $"You Win!\nFinal Dude Count: {finalDudeCount}";
        
        SetupSettings();
    }

    /// <summary>
    /// Reloads the config from GameManager and rebinds every field; old listeners are removed first
    /// so showing a screen again does not stack duplicate handlers writing into the config.
    /// </summary>
    private void SetupSettings()
    {
        gameConfig = GameManager.Instance.GetConfig();
        
        playerForwardSpeedInput.onEndEdit.RemoveAllListeners();
        playerSideSpeedInput.onEndEdit.RemoveAllListeners();
        initialDudeCountInput.onEndEdit.RemoveAllListeners();
        minFloorLengthInput.onEndEdit.RemoveAllListeners();
        maxFloorLengthInput.onEndEdit.RemoveAllListeners();
        firstObstacleDistanceInput.onEndEdit.RemoveAllListeners();
        obstacleEndSpacingInput.onEndEdit.RemoveAllListeners();
        minObstacleDistanceInput.onEndEdit.RemoveAllListeners();
        maxObstacleDistanceInput.onEndEdit.RemoveAllListeners();
        leftObstaclePosInput.onEndEdit.RemoveAllListeners();
        rightObstaclePosInput.onEndEdit.RemoveAllListeners();
        minObstaclesPerGateInput.onEndEdit.RemoveAllListeners();
        maxObstaclesPerGateInput.onEndEdit.RemoveAllListeners();
        
        // Fields show the config as GameManager holds it now, replacing any edits left from the
        // last screen.
        playerForwardSpeedInput.text = gameConfig.playerForwardSpeed.ToString();
        playerSideSpeedInput.text = gameConfig.playerSideSpeed.ToString();
        initialDudeCountInput.text = gameConfig.initialDudeCount.ToString();
        minFloorLengthInput.text = gameConfig.minMaxFloorLength.x.ToString();
        maxFloorLengthInput.text = gameConfig.minMaxFloorLength.y.ToString();
        firstObstacleDistanceInput.text = gameConfig.firstObstacleDistance.ToString();
        obstacleEndSpacingInput.text = gameConfig.obstacleEndSpacing.ToString();
        minObstacleDistanceInput.text = gameConfig.obstacleMinMaxDistance.x.ToString();
        maxObstacleDistanceInput.text = gameConfig.obstacleMinMaxDistance.y.ToString();
        leftObstaclePosInput.text = gameConfig.obstacleLeftRightPos.x.ToString();
        rightObstaclePosInput.text = gameConfig.obstacleLeftRightPos.y.ToString();
        minObstaclesPerGateInput.text = gameConfig.minMaxObstaclesPerGate.x.ToString();
        maxObstaclesPerGateInput.text = gameConfig.minMaxObstaclesPerGate.y.ToString();

        // Each listener parses when editing ends and writes only on success, so text that does not
        // parse leaves the previous value; parsing and ToString both use the current culture.
        playerForwardSpeedInput.onEndEdit.AddListener(val => 
        { if (float.TryParse(val, out var v)) gameConfig.playerForwardSpeed = v; });

        playerSideSpeedInput.onEndEdit.AddListener(val => 
        { if (float.TryParse(val, out var v)) gameConfig.playerSideSpeed = v; });

        initialDudeCountInput.onEndEdit.AddListener(val => 
        { if (int.TryParse(val, out var v)) gameConfig.initialDudeCount = v; });

        minFloorLengthInput.onEndEdit.AddListener(val => 
        { if (float.TryParse(val, out var v)) gameConfig.minMaxFloorLength.x = v; });

        maxFloorLengthInput.onEndEdit.AddListener(val => 
        { if (float.TryParse(val, out var v)) gameConfig.minMaxFloorLength.y = v; });

        firstObstacleDistanceInput.onEndEdit.AddListener(val => 
        { if (float.TryParse(val, out var v)) gameConfig.firstObstacleDistance = v; });

        obstacleEndSpacingInput.onEndEdit.AddListener(val => 
        { if (float.TryParse(val, out var v)) gameConfig.obstacleEndSpacing = v; });

        minObstacleDistanceInput.onEndEdit.AddListener(val => 
        { if (float.TryParse(val, out var v)) gameConfig.obstacleMinMaxDistance.x = v; });

        maxObstacleDistanceInput.onEndEdit.AddListener(val => 
        { if (float.TryParse(val, out var v)) gameConfig.obstacleMinMaxDistance.y = v; });

        leftObstaclePosInput.onEndEdit.AddListener(val => 
        { if (float.TryParse(val, out var v)) gameConfig.obstacleLeftRightPos.x = v; });

        rightObstaclePosInput.onEndEdit.AddListener(val => 
        { if (float.TryParse(val, out var v)) gameConfig.obstacleLeftRightPos.y = v; });

        // The per-gate counts are stored as floats in a Vector2, so fractional entries are
        // accepted.
        minObstaclesPerGateInput.onEndEdit.AddListener(val => 
        { if (float.TryParse(val, out var v)) gameConfig.minMaxObstaclesPerGate.x = v; });

        maxObstaclesPerGateInput.onEndEdit.AddListener(val => 
        { if (float.TryParse(val, out var v)) gameConfig.minMaxObstaclesPerGate.y = v; });
    }

    /// <summary>
    /// Lerps alpha from its current value to targetAlpha over duration seconds of frame time, then
    /// snaps to the target; Mathf.Lerp clamps t, so an overshooting last frame still stops there.
    /// Example: duration 1 and a 0.25 s frame moves alpha a quarter of the way.
    /// </summary>
    private IEnumerator FadeCoroutine(CanvasGroup cg, float duration, float targetAlpha)
    {
        var initialAlpha = cg.alpha;
        var elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            cg.alpha = Mathf.Lerp(initialAlpha, targetAlpha, elapsed / duration);
            yield return null;
        }

        cg.alpha = targetAlpha;

        // Interactivity is switched off at alpha 0 and on above 0.001, and left unchanged for
        // values in between.
        if (Mathf.Approximately(cg.alpha, 0f))
        {
            cg.interactable = false;
            cg.blocksRaycasts = false;
        }
        else if (cg.alpha > 0.001f)
        {
            cg.interactable = true;
            cg.blocksRaycasts = true;
        }
    }
}
