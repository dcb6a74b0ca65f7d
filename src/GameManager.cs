/*
 * Builds and runs one round: it stretches the floor to a random length, rebakes the navigation
 * mesh, lays out obstacles and gates ending in a finish, and spawns followers that chase the
 * player. Gate, Dude and Player events flow back here: gate formulas grow or shrink the follower
 * list, obstacle hits remove a follower, an empty list raises OnGameEnd and reaching the finish
 * raises OnGameWin with the count. The two lists hold everything spawned so ClearGame can destroy
 * it before a restart, and GameConfig carries the tunable values to and from the UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.AI;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Length of the floor along z at scale 1; the z scale is the wanted length divided by this.
    /// </summary>
    private const float FLOOR_DEFAULT_SIZE = 10f;
    
    [Header("Scene References")]
    [SerializeField]
    private GameObject floorObject;
    [SerializeField]
    private Player player;
    
    [Header("Game Settings")]
    [SerializeField]
    private float playerForwardSpeed = 2f;
    [SerializeField]
    private float playerSideSpeed = 3f;
    [SerializeField]
    private int initialDudeCount = 1;
    [SerializeField]
    private Vector2 minMaxFloorLength = new Vector2(150f, 500f);
    [SerializeField]
    private float firstObstacleDistance = 10f;
    [SerializeField]
    private float obstacleEndSpacing = 5f;
    [SerializeField]
    private Vector2 obstacleMinMaxDistance = new Vector2(5f, 10f);
    [SerializeField]
    private Vector2 obstacleLeftRightPos = new Vector2(-3f, 3f);
    [SerializeField]
    private Vector2 minMaxObstaclesPerGate = new Vector2(2f, 4f);
    [SerializeField]
    private string[] gateFormulas = { "+1", "+2", "-1", "*2" };
    
    [Header("Prefabs")]
    [SerializeField]
    private GameObject dudePrefab;
    [SerializeField]
    private GameObject gatePrefab;
    [SerializeField]
    private GameObject finishPrefab;
    [SerializeField]
    private List<GameObject> obstaclePrefabs;
    
    private float floorLength;
    
    /// <summary>
    /// Live followers; the count is the input to every gate formula and the score passed to
    /// OnGameWin.
    /// </summary>
    private readonly List<Dude> dudes = new();
    private readonly List<GameObject> spawnedObstacles = new();
    
    public static GameManager Instance { get; private set; }
    public static event Action OnGameEnd;
    public static event Action<int> OnGameWin;

    /// <summary>
    /// player must already be assigned here, since its instance event is subscribed without a null
    /// check.
    /// </summary>
    private void OnEnable()
    {
        Gate.OnGatePassed += ApplyGateFormula;
        Dude.OnDudeHitObstacle += KillDude;
        player.OnPlayerFinish += WinGame;
    }
    
    private void OnDisable()
    {
        Gate.OnGatePassed -= ApplyGateFormula;
        Dude.OnDudeHitObstacle -= KillDude;
        
        if (player)
            player.OnPlayerFinish -= WinGame;
    }

    /// <summary>
    /// A second manager destroys its own object so Instance keeps pointing at the first.
    /// </summary>
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
        }
    }

    private void Start()
    {
        if (floorObject == null)
        {
            Debug.LogError("Floor object is not assigned in the inspector.");
            return;
        }

        if (player == null)
        {
            Debug.LogError("Player object is not assigned in the inspector.");
            return;
        }

        StartGame();
    }

    private void StartGame()
    {
        Vector3 floorScale = floorObject.transform.localScale;
        floorLength = UnityEngine.Random.Range(minMaxFloorLength.x, minMaxFloorLength.y);
        // Example: a length of 200 with FLOOR_DEFAULT_SIZE 10 gives a z scale of 20.
        floorScale.z = floorLength / FLOOR_DEFAULT_SIZE;
        floorObject.transform.localScale = floorScale;
        
        // The mesh is rebuilt after rescaling so agents can walk the whole new length.
        if (floorObject.TryGetComponent<NavMeshSurface>(out var navMeshSurface))
        {
            navMeshSurface.BuildNavMesh();
        }
        else
        {
            Debug.LogError("NavMeshSurface component not found on the floor object.");
        }
        
        spawnedObstacles.Clear();
        dudes.Clear();

        // Spawn platforms and gates
        PopulateMap();
        
        // Spawn initial dudes
        SpawnDudes(initialDudeCount); 
        
        // Set player speeds
        player.GetComponent<PlayerController>().SetSpeeds(playerForwardSpeed, playerSideSpeed);
    }

    /// <summary>
    /// Each follower starts on the player and runs at 1.5 times the forward speed so it can catch
    /// up, e.g. 3 when the player moves at 2.
    /// </summary>
    private void SpawnDudes(int spawnCount)
    {
        for (var i = 0; i < spawnCount; i++)
        {
            var dude = Instantiate(dudePrefab, player.transform.position, Quaternion.identity).GetComponent<Dude>();
            dude.SetTarget(player.transform);
            dude.GetComponent<NavMeshAgent>().speed = playerForwardSpeed * 1.5f;
            dudes.Add(dude);
        }
    }

    /// <summary>
    /// Takes the last follower in the list each time and stops once the list is empty, so asking
    /// for more than exist removes all of them and KillDude then ends the game.
    /// </summary>
    private void RemoveDudes(int removeCount)
    {
        for (var i = 0; i < removeCount && dudes.Count > 0; i++)
        {
            var dude = dudes[^1];
            KillDude(dude);
        }
    }
    
    /// <summary>
    /// Followers not in the list are ignored, so a second hit on one already removed does nothing.
    /// </summary>
    private void KillDude(Dude dude)
    {
        if (!dudes.Contains(dude)) return;
        
        dudes.Remove(dude);
        Destroy(dude.gameObject);
        
        if (dudes.Count == 0)
            EndGame();
    }

    /// <summary>
    /// Walks z from firstObstacleDistance in random steps; the first slot and each slot after a run
    /// of obstacles becomes a gate at x=0, the others become obstacles on the left or right x.
    /// Example with defaults and a 150 floor: slots continue while z stays below 150-10-5=135, then
    /// the finish goes at z=150.
    /// </summary>
    private void PopulateMap()
    {
        var lastObstaclePos = firstObstacleDistance;
        var sameSideSpawned = 0;

        do
        {
            var leftRightPos = UnityEngine.Random.Range(0f, 1f) < 0.5f ? obstacleLeftRightPos.x : obstacleLeftRightPos.y;

            // The run threshold is redrawn on each pass, so the number of obstacles between gates
            // varies; the equality check makes the starting slot a gate, since lastObstaclePos
            // still equals its start value there.
            if (sameSideSpawned >= UnityEngine.Random.Range(minMaxObstaclesPerGate.x, minMaxObstaclesPerGate.y) ||
                lastObstaclePos == firstObstacleDistance)
            {
                SpawnGate(new Vector2(0, lastObstaclePos));
                sameSideSpawned = 0;
            }
            else
            {
                sameSideSpawned++;
                
                var obstacle = Instantiate(obstaclePrefabs[UnityEngine.Random.Range(0, obstaclePrefabs.Count)]);
                obstacle.transform.position = new Vector3(leftRightPos, 0, lastObstaclePos);
                spawnedObstacles.Add(obstacle);
            }
            
            lastObstaclePos += UnityEngine.Random.Range(obstacleMinMaxDistance.x, obstacleMinMaxDistance.y);
        } while (lastObstaclePos < floorLength - firstObstacleDistance - obstacleEndSpacing);
        
        var finish = Instantiate(finishPrefab, new Vector3(0, 0, floorLength), Quaternion.identity);
        spawnedObstacles.Add(finish);
    }
    
    /// <summary>
    /// Fills each child Gate with a formula; one randomly chosen child gets a formula starting with
    /// + or *, so a row offers such an option whenever gateFormulas contains one.
    /// </summary>
    private void SpawnGate(Vector2 xzPos)
    {
        var gate = Instantiate(gatePrefab, new Vector3(xzPos.x, 0, xzPos.y), Quaternion.identity);
        var gates = gate.GetComponentsInChildren<Gate>();
        
        var positiveIndex = UnityEngine.Random.Range(0, gates.Length);
        for (var i = 0; i < gates.Length; i++)
        {
            var gateFormula = "";
            if (i == positiveIndex)
            {
                // Shuffles the + and * formulas by random sort keys and takes the first; if there
                // are none FirstOrDefault gives null and a random formula of any kind is used.
                gateFormula = gateFormulas
                                  .Where(f => f.StartsWith("+") || f.StartsWith("*"))
                                  .OrderBy(_ => UnityEngine.Random.value)
                                  .FirstOrDefault() 
                              ?? gateFormulas[UnityEngine.Random.Range(0, gateFormulas.Length)]; // Fallback
            }
            else
            {
                gateFormula = gateFormulas[UnityEngine.Random.Range(0, gateFormulas.Length)];
            }
            
            gates[i].SetGateFormula(gateFormula);
        }
        
        spawnedObstacles.Add(gate);
    }
    
    /// <summary>
    /// Evaluates the formula strictly left to right on the follower count, then spawns or removes
    /// the difference. Example with 3 followers: "*2" gives 6 and spawns 3; "+2*3" gives 15; "-1"
    /// with 1 follower gives 0, removes it and ends the game.
    /// </summary>
    private void ApplyGateFormula(string formula)
    {
        Debug.Log("Applying gate formula: " + formula);

        var dudeCount = dudes.Count;
        var result = dudeCount;

        // Each pass consumes one operator character, then the digits after it; i advances by at
        // least one per pass, so the loop ends.
        for (var i = 0; i < formula.Length;)
        {
            var op = formula[i++];

            // Extract the number following the operator
            var start = i;
            while (i < formula.Length && char.IsDigit(formula[i])) i++;
            
            // With no digits after the operator the slice is empty, the parse fails and that
            // operator is skipped.
            if (!int.TryParse(formula[start..i], out var num)) 
                continue;

            // Apply the operation
            result = op switch
            {
                '+' => result + num,
                '-' => result - num,
                '*' => result * num,
                '/' => result / num,
                _ => result
            };
        }
        
        // Floored at 0 so a large subtraction cannot ask for a negative total.
        result = Math.Max(0, result);
        
        var dudeDiff = result - dudeCount;

        switch (dudeDiff)
        {
            case > 0:
                SpawnDudes(dudeDiff);
                break;
            case < 0:
                RemoveDudes(-dudeDiff);
                break;
        }
    }

    private void EndGame()
    {
        OnGameEnd?.Invoke();
    }
    
    private void WinGame()
    {
        OnGameWin?.Invoke(dudes.Count);
    }

    public void RestartGame()
    {
        ClearGame();
        StartGame();
    }

    /// <summary>
    /// Moves the player back to the origin and destroys all tracked objects; the lists are cleared
    /// after the loops, since changing them inside foreach would throw.
    /// </summary>
    public void ClearGame()
    {
        player.transform.position = Vector3.zero;
        foreach (var dude in dudes)
            Destroy(dude.gameObject);
        
        foreach (var obstacle in spawnedObstacles)
            Destroy(obstacle);
        
        dudes.Clear();
        spawnedObstacles.Clear();
    }
    
    /// <summary>
    /// Clears the map and raises OnGameEnd so the UI shows its game over screen.
    /// </summary>
    public void StopGame()
    {
        ClearGame();
        EndGame();
    }
    
    /// <summary>
    /// Copies the tunable values only; gateFormulas and prefabs are not part of GameConfig. They
    /// take effect on the next StartGame.
    /// </summary>
    public void SetConfig(GameConfig gameConfig)
    {
        playerForwardSpeed = gameConfig.playerForwardSpeed;
        playerSideSpeed = gameConfig.playerSideSpeed;
        initialDudeCount = gameConfig.initialDudeCount;
        minMaxFloorLength = gameConfig.minMaxFloorLength;
        firstObstacleDistance = gameConfig.firstObstacleDistance;
        obstacleEndSpacing = gameConfig.obstacleEndSpacing;
        obstacleMinMaxDistance = gameConfig.obstacleMinMaxDistance;
        obstacleLeftRightPos = gameConfig.obstacleLeftRightPos;
        minMaxObstaclesPerGate = gameConfig.minMaxObstaclesPerGate;
    }
    
    public GameConfig GetConfig()
    {
        return new GameConfig(playerForwardSpeed, playerSideSpeed, initialDudeCount, minMaxFloorLength, 
            firstObstacleDistance, obstacleEndSpacing, obstacleMinMaxDistance, obstacleLeftRightPos, minMaxObstaclesPerGate);
    }
}

[Serializable]
public struct GameConfig
{
    public float playerForwardSpeed, playerSideSpeed;
    public int initialDudeCount;
    public Vector2 minMaxFloorLength;
    public float firstObstacleDistance;
    public float obstacleEndSpacing;
    public Vector2 obstacleMinMaxDistance;
    public Vector2 obstacleLeftRightPos;
    public Vector2 minMaxObstaclesPerGate;
    
    public GameConfig(float forwardSpeed, float sideSpeed, int dudeCount, Vector2 floorLength, 
        float firstObsDist, float obsEndSpacing, Vector2 obsMinMaxDist, Vector2 obsLeftRightPos, Vector2 minMaxObsPerGate)
    {
        playerForwardSpeed = forwardSpeed;
        playerSideSpeed = sideSpeed;
        initialDudeCount = dudeCount;
        minMaxFloorLength = floorLength;
        firstObstacleDistance = firstObsDist;
        obstacleEndSpacing = obsEndSpacing;
        obstacleMinMaxDistance = obsMinMaxDist;
        obstacleLeftRightPos = obsLeftRightPos;
        minMaxObstaclesPerGate = minMaxObsPerGate;
    }
}
