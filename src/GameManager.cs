/*
 * Runs one dance round on the client. GameStart takes the server's song-start data, resets state,
 * loads the song's move windows from JSON and sets a play flag, after which FixedRun samples the
 * accelerometer every other frame. Each sample is buffered, and _TryMove scores the current move
 * window once its end plus a 75 ms slack has passed, applying the gold-move and on-fire rules
 * before sending the per-move score to the server. Running totals grow through a ScoreChanged
 * event round-trip that _SetScore raises and _OnScoreChanged consumes. The SongEnd event stops
 * play, computes the final scaled score and calories, and reports them to the server and
 * HealthKit.
 */
using System;
using UnityEngine;
using System.Collections;
using LitJson;

using System.Collections.Generic;

using WelsaRix;

public class GameManager : Manager
{
    private string _currentSongID;
    private string _currentCategoryID = string.Empty;
    public string previousSetCat = string.Empty;

    public string CurrentCategoryID
    {
        get
        {
            return _currentCategoryID;
        }
    }

    public string CurrentSongID
    {
        // Falls back to the data's default song ID whenever no ID is stored, so readers do not see
        // an empty ID while a default exists; the setter stores values as given, empty ones
        // included.
        get
        {
            if (string.IsNullOrEmpty(_currentSongID))
            { 
                return SongData.Instance.DefaultSongID;
            }
            return _currentSongID;
        }
        set
        {
            _currentSongID = value;
        }
    }

    /// <summary>
    /// Empty arguments are replaced with the data defaults. The category is overwritten on every
    /// call, so passing only a song ID resets the category to the default.
    /// </summary>
    public void SetCurrentSongID(string songID, string categoryID = "")
    {
        if (string.IsNullOrEmpty(songID))
        {
            songID = SongData.Instance.DefaultSongID;
            Debug.Log("Resseting song ID : " + songID);
        }
            
        if (string.IsNullOrEmpty(categoryID))
        {
            categoryID = SongData.Instance.DefaultCategory;
            Debug.Log("Resseting category ID : " + categoryID);
        }

        _currentCategoryID = categoryID;
        _currentSongID = songID;
    }

    /// <summary>
    /// Resets only when both fields are empty; a stored category with no song, or a song with no
    /// category, is left as is.
    /// </summary>
    public void CheckSongIDViability()
    {
        
        if (string.IsNullOrEmpty(_currentSongID) && string.IsNullOrEmpty(_currentCategoryID))
        {
            SongData songData = SongData.Instance;
            SetCurrentSongID(songData.DefaultSongID, songData.DefaultCategory);
        }
    }

    public int coachIndex = 0;
    public bool isStalling = false;

    public int _scoreFromServer;

    private float _gameStartTime;
    private float _gameEndTime;
    private long _gameStartServerTimeMs;
    private long _initialGameStartServerTimeMs;
    private bool _gameStart = false;
    private int _score = 0;
    private int _serverSongNumber;

    public int ScoreFromServer
    {
        get
        {
            return _scoreFromServer;
        }
        set
        {
            _scoreFromServer = value;
        }
    }

    private static GameManager s_instance;

    public string lastMapPlayed;

    private readonly int MAX_SCORE = 13333;

    /// <summary>
    /// These handlers are registered at construction, including the ScoreChanged handler that
    /// accumulates _totalScore; the SongEnd handler is added only in Start.
    /// </summary>
    public GameManager()
    {
        EventManager.Instance.RegisterEvent(this, EventSignal.RoomClosed, _OnRoomClosed);
        EventManager.Instance.RegisterEvent(this, EventSignal.Disconnected, _OnNetError);
        EventManager.Instance.RegisterEvent(this, EventSignal.ScoreChanged, _OnScoreChanged);
    }

    public override void Start()
    {
        EventManager.Instance.RegisterEvent(this, EventSignal.SongEnd, _EndSong);
    }

    public static GameManager Instance
    {
        get
        {
            return s_instance;
        }
    }

    /// <summary>
    /// The first instance to run Init becomes the shared Instance; later instances return without
    /// replacing it.
    /// </summary>
    public override void Init()
    {
        if (s_instance != null)
            return;
        s_instance = this;
    }

    public void GameStart(SongStart songStart)
    {
        _serverSongNumber = songStart.songNr;

        // A zero start time keeps whatever server start time the previous round left, so the
        // baseline copied next may carry over from that round.
        if (songStart.songStart != 0)
        {
            _gameStartServerTimeMs = songStart.songStart;
        }

		// Baseline for AdjustGameStartTime, which offsets from this value instead of accumulating
		// offsets.
		_initialGameStartServerTimeMs = _gameStartServerTimeMs;

        _gameStartTime = UnityEngine.Time.realtimeSinceStartup;

        _score = 0;

        // The empty category forces the default category.
        SetCurrentSongID(songStart.songName, string.Empty);

        if (songStart.racetrackColor != null)
        {
            AppCoreDatas.Instance.PlayerColor = songStart.racetrackColor;
        }

        // After the call above, CurrentSongID differs from the server name only when that name is
        // empty, in which case the default is stored again.
        string expectedSongID = songStart.songName;
        if (CurrentSongID != expectedSongID)
        {
            Debug.Log("SongID [" + expectedSongID + "] is not same as the select song [" + CurrentSongID + "]");
            SetCurrentSongID(expectedSongID, string.Empty);
        }

        int expectedCoachIndex = songStart.coachNbr;
        // The server's coach number replaces the locally selected one.
        if (coachIndex != expectedCoachIndex)
        {
            Debug.Log("coach index [" + expectedCoachIndex + "] is not same as the select coach [" + coachIndex + "]");
            coachIndex = expectedCoachIndex;
        }

        isStalling = false;

        // scoreWhenLeftRoom becomes the base score added to every scaled score, so a player who
        // rejoins keeps the points earned before leaving.
        InitDanceManager(expectedSongID, expectedCoachIndex, songStart.scoreWhenLeftRoom);

        // _SetScore drops scores while this is false, and the network handlers end a game only
        // while it is true.
        _gameStart = true;
       
        EventManager.Instance.SendEvent(EventSignal.GameStart, null);

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    void _OnRoomClosed(object arg)
    {
        if (_gameStart)
        {
            _GameEnd();
        }
    }

    /// <summary>
    /// Unlike a room close, a disconnect also stops motion scoring and closes the scoring session.
    /// </summary>
    void _OnNetError(object arg)
    {
        if (_gameStart)
        {
            _GameEnd();
            StopPlay();
        }
    }
    
    void _GameEnd()
    {
        _gameStart = false;
        _gameEndTime = UnityEngine.Time.realtimeSinceStartup;

        EventManager.Instance.SendEvent(EventSignal.GameEnd, null);
    }
    
    public int GetGameCurrentTime()
    {
        return (int)(UnityEngine.Time.realtimeSinceStartup - _gameStartTime);
    }

    /// <summary>
    /// While a game runs, this returns the elapsed seconds so far rather than a total; both paths
    /// truncate to whole seconds.
    /// </summary>
    public int GetGameTotalTime()
    {
        if (_gameStart)
        {
            UnityEngine.Debug.Log("Game is not over");
            return GetGameCurrentTime();
        }

        return (int)(_gameEndTime - _gameStartTime);
    }
        
    public static float scorePointer = 0.5f;
    /// <summary>
    /// Besides recording the scaled score, this raises ScoreChanged, whose handler _OnScoreChanged
    /// adds the raw score to _totalScore. Totals therefore grow only for moves scored while
    /// _gameStart is true.
    /// </summary>
    void _SetScore(ScoreChangedData score)
    {
        if (!_gameStart)
        {
            return;
        }

        _score = score.currentScore;
        
        EventManager.Instance.SendEvent(EventSignal.ScoreChanged, new ScoreChangedData(score.rawScore, _score));
    }

    /// <summary>
    /// Offsets are relative to the initial server start, so calling with 200 and then 300 yields
    /// initial + 300, not initial + 500.
    /// </summary>
    public void AdjustGameStartTime(long t)
    {
        _gameStartServerTimeMs = _initialGameStartServerTimeMs + t;
    }

    public int GetMaxScore(){
        return MAX_SCORE;
    }

    long _GetGameStartTime()
    {
        return _gameStartServerTimeMs;
    }

    public int GetStarNumber()
    {
        // Returns the score threshold of the highest star level that the score reaches, not a
        // star count.
        for (int i = AppCoreDatas.Instance.maxStars - 1; i >= 0; i--)
        {
            // At 2000 points per star, a score of 7500 first matches at star 3 when counting down
            // (given maxStars is at least 3) and returns 6000. Below 2000 nothing matches and 0 is
            // returned.
            if (_score >= GameRule.GetScoreByStar(i + 1))
            {
                return GameRule.GetScoreByStar((i + 1));
            }
        }
        return 0;
    }

    private int _GetServerSongNumber()
    {
        return _serverSongNumber;
    }

    /// <summary>
    /// Parsed array of move windows; each element is read for time, duration, name and an optional
    /// goldMove key.
    /// </summary>
    private JsonData _songMoveInfo;
    /// <summary>
    /// Index of the next window to score. Hot-join skipping and _TryMove advance it, and it can end
    /// up equal to the window count.
    /// </summary>
    private int _currentWindow;
    /// <summary>
    /// Slack after a window's end before it is scored; _CalcScore also searches back up to twice
    /// this span for the best window end.
    /// </summary>
    private int _slidingWindowLength = 75; // in ms
    private float _totalScore;

    private int _goldMoveCount;
    private int _baseScore;
    private float _maxRawScore;
    private int _onFireGauge;
    private int _numberOfCompletedGoldMoves;

    /// <summary>
    /// Order matters here. SetStartValues clears the totals before parsing, the gold count must be
    /// complete before _CalculateMaxScore, and hot-join skipping runs before play is flagged. On a
    /// parse failure the method returns before _StartPlay, so this call does not flag play.
    /// </summary>
    public void InitDanceManager(string songId, int coachNumber, int songBeginSong)
    {
        Debug.Log("Init Dance Manager!");

        SetStartValues(songBeginSong);

        if (!_ParseSongMoveInfo(songId, coachNumber))
        {
            Debug.LogError("FAILED TO LOAD MOVE INFO");
            return;
        }

        Debug.Log("GOLD count : " + _songMoveInfo.Count);
        for (int i = 0; i < _songMoveInfo.Count; i++)
        {
            // A window counts as gold whenever the goldMove key is present, whatever its value.
            if (((IDictionary)_songMoveInfo[i]).Contains("goldMove"))
            {
                _goldMoveCount++;
            }
			// Each move's scoring data is loaded by name for this song before any window is
			// scored.
			WelsaRix.JDCScoringManager.Instance.Load( songId, (string) _songMoveInfo[i]["name"]);
        }

        Debug.Log("Init dance manager complete");

        _CalculateMaxScore(_songMoveInfo.Count, _goldMoveCount);
        _HandleHotJoin();
        _StartPlay();
    }

    private void SetStartValues(int songBeginSong)
    {
        _totalScore = 0;
        _goldMoveCount = 0;
        _baseScore = songBeginSong;
        _maxRawScore = 0;
        _onFireGauge = 0;
        _numberOfCompletedGoldMoves = 0;
        _currentWindow = 0;
        perfectMoveCount = 0;
        goldMoveCount = 0;
        danceCount = 0;
        _sendGoldMoveOnce = false;
        _scoreResults.Clear();
    }

    /// <summary>
    /// Any exception from the path lookup, resource load or JSON parse is logged and reported as
    /// false, leaving _songMoveInfo with its previous value.
    /// </summary>
    private bool _ParseSongMoveInfo(string songId, int coachNumber)
    {
        try
        {
            string songMoveSongfilePath = BasicFunc.getSongMoveSource(songId, coachNumber);
            Debug.Log(songMoveSongfilePath + " source parsing");

			string songMoveSourceContent = DownloadContentManager.Instance.LoadResource(songMoveSongfilePath);
            _songMoveInfo = JsonMapper.ToObject(songMoveSourceContent);

            Debug.Log("move path : " + songMoveSongfilePath);
            return true;
        }
        catch(Exception e)
        {
            Debug.Log("parse song move info error : " +  e.ToString());
            return false;
        }
    }

    /// <summary>
    /// Gauge change per rating 0 to 3 (bad, ok, good, perfect); only good and perfect fill the
    /// gauge.
    /// </summary>
    public static int[] ON_FIRE_RATING_SCORES = new int[] { -2, -2, 1, 2 };
    public static int ON_FIRE_MAX_GAUGE = 20;
    /// <summary>
    /// The gauge runs from 0 to 20, and on-fire applies once it exceeds 10.
    /// </summary>
    public static int ON_FIRE_THRESHOLD = ON_FIRE_MAX_GAUGE / 2;
    public static float ON_FIRE_MULTIPLIER = 1.5f; //on - fire is capped at 50% of the max score / move.
    public static float GOLD_MOVE_SCORE = 5f; //gold move max score
    public static int PERFECT_STREAK_COUNT = 5;

    /// <summary>
    /// Best-case raw total. The first 10 / 2 = 5 moves build the gauge without the multiplier, and
    /// every later move, gold or not, scores under it. For 40 moves with 2 gold: 5 + 33 × 1.5 + 2 ×
    /// 5 × 1.5 = 69.5.
    /// </summary>
    private void _CalculateMaxScore(int totalMoveCount, int numberOfGoldMoves)
    {
        int scoreChange = ON_FIRE_RATING_SCORES[3];
        int numberOfPerfectsRequiredForOnFire = ON_FIRE_THRESHOLD / scoreChange;

        _maxRawScore =
            numberOfPerfectsRequiredForOnFire
            + (totalMoveCount - numberOfPerfectsRequiredForOnFire - numberOfGoldMoves) * ON_FIRE_MULTIPLIER
            + (numberOfGoldMoves * GOLD_MOVE_SCORE * ON_FIRE_MULTIPLIER); 
    }

    /// <summary>
    /// For a player joining mid-song, skips every window whose end plus the 75 ms slack is already
    /// past, so scoring starts at the move in progress. The loop stops at the first unfinished
    /// window or when the index reaches the window count.
    /// </summary>
    private void _HandleHotJoin()
    {
        long currentTime = BasicFunc.getCurrentTime();
        long gameStartTime = _GetGameStartTime();

		JsonData songWindowJson = _songMoveInfo[ _currentWindow ];
		int time = (int)( songWindowJson[ "time" ] );
		int duration = (int)( songWindowJson[ "duration" ] );

		while( currentTime > gameStartTime + time + duration + _slidingWindowLength ) {
			_currentWindow++;
			if (_currentWindow >= _songMoveInfo.Count)
			{
				break;
			}

			songWindowJson = _songMoveInfo[ _currentWindow ];
			time = (int)( songWindowJson[ "time" ] );
			duration = (int)( songWindowJson[ "duration" ] );
		}
    }

    private bool _startPlayFlag;

    private void _StartPlay()
    {
        _startPlayFlag = true;
    }

    /// <summary>
    /// Clearing the flag stops FixedRun from sampling, and the scoring session is closed under the
    /// current song ID.
    /// </summary>
    public void StopPlay()
    {
        _startPlayFlag = false;
        JDCScoringManager.Instance.Close( CurrentSongID );
    }

    public override void FixedRun()
    {
        // Scoring runs only on even frame numbers, which halves the sampling rate.
        bool lower60FPS = Time.frameCount % 2 == 0;

        if (lower60FPS && _startPlayFlag)
        {
            _CheckMotion();
        }
    }

    float _thdScaling = 1.1f;
    bool _scalingEnabled = true;
    bool _clampingEnabled = true;
    /// <summary>
    /// Acceleration components are clamped to plus or minus this value before buffering.
    /// </summary>
    float _wiiMaxSensorValue = 3.4f;
    float _maxSensorValue = 2.0f;
    bool _autoAdjustEnabled = true;
    System.Random _randomizer = new System.Random();

    /// <summary>
    /// Shared sample buffer; both appends and copies lock on the list itself.
    /// </summary>
    List<BufferedMove> _bufferedMoves = new System.Collections.Generic.List<BufferedMove>();
    List<ScoreResult> _scoreResults = new System.Collections.Generic.List<ScoreResult>();
    /// <summary>
    /// Each call buffers one clamped accelerometer sample and offers its index to _TryMove. A false
    /// result means the current window has not finished yet or has already been scored.
    /// </summary>
    void _CheckMotion()
    {
        if (isStalling) return;

        try
        {
            double x = 0.0;
            double y = 0.0;
            double z = 0.0; 
						
            x = (double)Input.acceleration.x;
            y = (double)Input.acceleration.y;
            z = (double)Input.acceleration.z;

            double max = _wiiMaxSensorValue;
            double min = -max;

            // Clamp example: x = 5.0 becomes 3.4 and x = -4.0 becomes -3.4.
            double temp = x < max ? x : max;
            x = x < min ? min : temp;

            temp = y < max ? y : max;
            y = y < min ? min : temp;

            temp = z < max ? z : max;
            z = z < min ? min : temp;

            // now decides whether the window has ended, while the sample keeps its own timestamp
            // from a separate clock read.
            long now = BasicFunc.getCurrentTime();

            BufferedMove move;
            move = new BufferedMove();
            move.currTime = BasicFunc.getCurrentTime();
            move.x = x;
            move.y = y;
            move.z = z;

            int bufferIndex;
            lock (_bufferedMoves)
            {
                _bufferedMoves.Add(move);

                bufferIndex = _bufferedMoves.Count - 1;
            }

            if (!_TryMove(_currentWindow, bufferIndex, now))
            {
                return;
            }
        }
        catch(Exception e)
        {
            Debug.Log(e.ToString());
        }
    }

    /// <summary>
    /// Play stops first, so no further window is scored while the final values are computed; the
    /// final scaled score also selects the horoscope sent with it.
    /// </summary>
    private void _EndSong(object obj)
    {
        StopPlay();

        int score = _GetScaledScore();
        int finalKCalBurned = _GetBurnedKiloCalories();

        WelsaRix.AppCoreDatas.Instance.KCalBurned = finalKCalBurned;
        UnityHealthKit.SetCurrentCalories(finalKCalBurned);

        UnityHealthKit.AddActivity();
        ConnectionManager.Instance.SendPlayerEndScoreObject(score, _GetHoroscopeFromScore(score), _GetServerSongNumber(), finalKCalBurned);
    }
    
    public static int finalScore = 0;

    /// <summary>
    /// Scores window localCurrentWindow exactly once, and only after its end time plus slack has
    /// passed. moveBufferIndex is the newest sample and serves as the latest candidate window end.
    /// </summary>
    private bool _TryMove(int localCurrentWindow, int moveBufferIndex, long currTime)
    {
        int time = 0;
        int duration = 0;
        string moveName = String.Empty;

        JsonData songWindowJson = null;

        if (localCurrentWindow < _songMoveInfo.Count)
        {
            songWindowJson = _songMoveInfo[localCurrentWindow];

            time = (int)(songWindowJson["time"]);
            duration = (int)(songWindowJson["duration"]);
            moveName = (string)(songWindowJson["name"]);
        }
        else
        {
            return false;
        }

        if (currTime <= _GetGameStartTime() + time + duration + _slidingWindowLength)
        {
            return false;
        }

        // The compare-and-advance under the lock lets only one caller claim a window; a caller
        // holding a stale index returns false.
        lock (this)
        {
            if (localCurrentWindow != _currentWindow)
            {
                return false;
            }

            ++_currentWindow;
        }

        ScoreResult scoreResult = _CalcScore(duration, moveBufferIndex, moveName);
        // The gold and on-fire rules may rewrite the raw score and rating before anything is sent.
        _ProcessScoreResult(ref scoreResult, ((IDictionary)songWindowJson).Contains("goldMove"));
        DanceView.isGoldMove = ((IDictionary)songWindowJson).Contains("goldMove");

        // The sent score already includes this move's raw score, which is not yet in _totalScore.
        // Rating 4 maps to the last label.
        ConnectionManager.Instance.SendPlayerScoreObject(_CalcScaledScore(scoreResult.rawScore), localCurrentWindow, scoreRating[scoreResult.rating], _GetServerSongNumber());

 		long now = _GetGameStartTime() + time + duration + _slidingWindowLength;

		finalScore = _CalcScaledScore(scoreResult.rawScore);
        // ScoreChanged raised from here adds this raw score to _totalScore, so the next move's
        // scaled score starts from the updated total.
        _SetScore(new ScoreChangedData(scoreResult.rawScore, _CalcScaledScore(scoreResult.rawScore)));
        
        EventManager.Instance.SendEvent(EventSignal.ScoreCalculated, new SimpleObject<int>(scoreResult.rating));
        return true;
    }

    /// <summary>
    /// Casts the event argument to ScoreChangedData and adds its rawScore to the total that both
    /// scaled-score methods divide by _maxRawScore.
    /// </summary>
    private void _OnScoreChanged(object arg)
    {
        ScoreChangedData score = arg as ScoreChangedData;
        float rawScoreChange = score.rawScore;
        _totalScore += rawScoreChange;
    }

    /// <summary>
    /// Searches for the best window end near the newest sample. Starting at lastBuffer, it steps
    /// back through earlier samples while their time stays within 2 × 75 = 150 ms of the newest,
    /// scoring each candidate end with the samples covering duration ms before it.
    /// </summary>
    private ScoreResult _CalcScore(int duration, int lastBuffer, string moveName)
    {
        long currTime = BasicFunc.getCurrentTime();

        List<BufferedMove> localBuffer;
        long targetTime;
        long windowEndTime;
        lock (_bufferedMoves)
        {
            targetTime = _bufferedMoves[lastBuffer].currTime;
            windowEndTime = targetTime;

            localBuffer = new List<BufferedMove>(_bufferedMoves.Count);
            _bufferedMoves.ForEach(delegate(BufferedMove move)
            {
                localBuffer.Add(move);
            });
        }

        List<ScoreResult> movesScores = new List<ScoreResult>(20);
        List<BufferedMove> moveData = new List<BufferedMove>(200);

        float bestRawScore = 0.0f;
        ScoreResult bestScore = new ScoreResult();

        while(windowEndTime >= targetTime - 2 * _slidingWindowLength)
        {
            moveData.Clear();
            int i = lastBuffer;
            long buffEndTime = localBuffer[ lastBuffer ].currTime;
            // Collects samples backwards from the candidate end while they lie within duration ms
            // of it, taking at least two even if they are spaced further apart; they are then
            // reversed into time order.
            while(i >= 0 && (buffEndTime - localBuffer[i].currTime <= duration || moveData.Count < 2))
            {
                moveData.Add(localBuffer[i]);
                --i;
            }
            moveData.Reverse();

            // The window start passed to scoring is the candidate end minus duration.
            ScoreResult score = JDCScoringManager.Instance.ScoreMove(CurrentSongID, moveName, windowEndTime - duration, duration, moveData);
            if (score.rawScore > bestRawScore)
            {
                bestRawScore = score.rawScore;
                bestScore = score;
            }

            movesScores.Add(score);

            // There is no earlier sample left to try as a window end.
            if (lastBuffer == 0)
            {
                break;
            }

            --lastBuffer;
            windowEndTime = localBuffer[ lastBuffer ].currTime; 
        }

        // With a single candidate this loop does not run, so the pointer update below, which
        // divides by Count - 1, is skipped.
        bool allScoresAreEqual = true;
        for (int i = 1; i < movesScores.Count; i++)
        {
            if (movesScores[ i - 1 ].rawScore != movesScores[ i ].rawScore)
            {
                allScoresAreEqual = false;
                break;
            }
        }

        ScoreResult finalScore;
        if (!_autoAdjustEnabled)
        {
            finalScore = bestScore;
        }
        else
        {
            // scorePointer is a static position across the candidates, with index 0 being the
            // latest window end, and it carries over across moves and rounds. Example: 11
            // candidates and a pointer of 0.5 pick index 5.
            finalScore = movesScores[(int)Math.Round(scorePointer * (movesScores.Count - 1))];

            if (!allScoresAreEqual)
            {
                int bestScoreIndex = movesScores.IndexOf(bestScore);
                float bestPointer = (float)bestScoreIndex / (movesScores.Count - 1);
                // Moves the pointer 20% of the way toward the best candidate. With the best at
                // index 10 of 11, bestPointer is 1.0, so 0.5 becomes 0.6 and the next move picks
                // index 6.
                scorePointer = (float)BasicFunc.clamp(scorePointer + (bestPointer - scorePointer) * 0.2f, 0.0, 1.0);
            }
        }

        return finalScore;
    }

    private void _ProcessScoreResult(ref ScoreResult scoreResult, bool isGoldMove)
    {
        // The gauge is updated from the original rating before gold handling. A perfect at gauge
        // 19 clamps to 20, and a bad at gauge 1 clamps to 0.
        int scoreChange = ON_FIRE_RATING_SCORES[scoreResult.rating];
        _onFireGauge = (int)BasicFunc.clamp(_onFireGauge + scoreChange, 0, ON_FIRE_MAX_GAUGE);

        // Gold windows are all-or-nothing: good or perfect earns the fixed gold score and rating
        // 4, and anything else scores 0 as bad.
        if (isGoldMove)
        {
            if (scoreResult.rating >= 2)
            {
                scoreResult.rawScore = GOLD_MOVE_SCORE;
                scoreResult.rating = 4;
            }
            else
            {
                scoreResult.rawScore = 0;
                scoreResult.rating = 0;
            }
        }

        // Once the gauge exceeds 10, the raw score, gold included, is multiplied by 1.5.
        if (_onFireGauge > ON_FIRE_THRESHOLD)
        {
            scoreResult.rawScore *= ON_FIRE_MULTIPLIER;
        }

        if (scoreResult.rating == 4)
        {
            _numberOfCompletedGoldMoves++;
        }

        _scoreResults.Add(scoreResult);

        // The view is notified once per round, when the completed gold count reaches the song's
        // gold count. With no gold moves, 0 equals 0, so this fires on the first scored window.
        if (_goldMoveCount == _numberOfCompletedGoldMoves && !_sendGoldMoveOnce)
        {
            _sendGoldMoveOnce = true;
            var dancingView = UIManager.Instance.GetController<DanceView>(ControllerViewID.DanceView);
            dancingView.MaxGoldmove();
        }
    }

    private int _GetScaledScore()
    {
        // Scales the accumulated raw total to the 0 to 13333 range and adds the base score.
        // Example: 34.75 of 69.5 gives 6666.5, which Math.Round rounds to even, 6666.
        return (int)Math.Round(_totalScore / _maxRawScore * MAX_SCORE) + _baseScore;
    }

    private int _CalcScaledScore(float rawScore)
    {
        return (int)Math.Round((_totalScore + rawScore) / _maxRawScore * MAX_SCORE) + _baseScore;
    }

    public int _GetMaxRawScore()
    {
        return (int)_maxRawScore;
    }

    private string[] scoreRating = { "bad", "ok", "good", "perfect", "yeah" };
    private string[] horoScope = { "Energetic", "Smooth", "Wild", "Cute" };

    /// <summary>
    /// Bands are 10000 and up, 6000 to 9999, 3000 to 5999, and below 3000.
    /// </summary>
    public string _GetHoroscopeFromScore(int scaledScore)
    {
        string horo;
        if (scaledScore >= 10000)
        {
            horo = horoScope[0];
        }
        else if (scaledScore >= 6000)
        {
            horo = horoScope[1];
        }
        else if (scaledScore >= 3000)
        {
            horo = horoScope[2];
        }
        else
        {
            horo = horoScope[3];
        }
        return horo;
    }

    public int perfectMoveCount = 0;
    public int goldMoveCount = 0;
    public int danceCount = 0;

    /// <summary>
    /// Sums a weight per scored window by rating; gold and perfect both count 1.0, and ratings
    /// outside 0 to 4 add nothing.
    /// </summary>
    private float _GetBurnedCaloriesPerformance()
    {
        float performance = 0;
        for (int i = 0; i < _scoreResults.Count; i++)
        {
            switch (_scoreResults[i].rating)
            {
                case 0://Bad
                    performance += 0.4f;
                    break;
                case 1://OK
                    performance += 0.7f;
                    break;                
                case 2://Good
                    performance += 0.9f;
                    break;                
                case 3://Perfect
                    performance += 1.0f;
                    break;
                case 4://Gold Move
                    performance += 1.0f;
                    break;
            }
        }
        return performance;
    }

    private bool _sendGoldMoveOnce = false;

    /// <summary>
    /// Kilocalories = minutes between the first and last move times × average performance × 7.2.
    /// Example: 3 minutes at an average of 0.8 gives 17.28, truncated to 17. The average divides by
    /// all windows in the song, not only the scored ones.
    /// </summary>
    private int _GetBurnedKiloCalories()
    {
        float performance = _GetBurnedCaloriesPerformance();
        float dur = 0.0f;
        if (_songMoveInfo.Count > 0)
        {
            dur = ((int)_songMoveInfo[ _songMoveInfo.Count - 1]["time"] - (int)_songMoveInfo[0]["time"]) / 60000.0f;
        }
        float count = _songMoveInfo.Count;

        int finalKCalBurned = (int)(dur * (performance / count) * 7.2f);
        return finalKCalBurned;
    }
}
