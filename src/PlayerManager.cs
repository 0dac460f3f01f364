using UnityEngine;

public class PlayerManager
{
    private static PlayerManager _instance;
    public PlayerHealth PlayerHealth;
    private GameObject _player;
    public bool HasPlayedOnce;
    public const string PlayerTag = "Player";

    public GameObject Player
    {
        get => _player;
        set
        {
            _player = value;
            // Assigning null keeps the previous PlayerHealth.
            if (_player != null)
            {
                PlayerHealth = _player.GetComponent<PlayerHealth>();
            }
        }
    }

    /// <summary>
    /// Instance gets init if not initialized on request
    /// </summary>
    public static PlayerManager Instance => _instance ??= new PlayerManager();

    /// <summary>
    /// Internalised PlayerName
    /// </summary>
    private string _playerName;

    /// <summary>
    /// Saves playername in playerprefs
    /// </summary>
    public string PlayerName
    {
        get
        {
            if (_playerName == null)
            {
                // Prefs are read only while the cached name is null, so later outside changes to
                // the key go unseen.
                _playerName = PlayerPrefs.GetString(PlayerNameKey);
            }

            return _playerName;
        }
        set
        {
            _playerName = value;
            PlayerPrefs.SetString(PlayerNameKey, _playerName);
        }
    }

    /// <summary>
    /// Constructor made private to enforce singleton
    /// </summary>
    private PlayerManager()
    {
        // Runs on the first Instance access; if nothing is tagged Player then, Player and
        // PlayerHealth stay null until Player is set.
        Player = GameObject.FindGameObjectWithTag(PlayerTag);
    }

    /// <summary>
    /// PersistentData for playername 
    /// </summary>
    private const string PlayerNameKey = "PlayerName";
}
