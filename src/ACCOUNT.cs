/*
 * Keeps the player's saved progress as one RecordAccount held by a lazily created static ACCOUNT:
 * per-scene stars and fail streaks, money, score, version, and audio and language settings.
 * Constructing it loads the encrypted save through XMLStoreClass, or builds defaults and writes
 * them at once. Each static method creates the instance on first use and then reads or changes its
 * record. Only the ones that go through save (AddResults, AddAward, AddMoney, DecMoney, SetFull,
 * Save) write the file, so other changes stay in memory until one of those runs. Reset drops the
 * instance so the next call reloads from disk.
 */
using System;
using UnityEngine;

public class ACCOUNT : XMLStoreClass{
	public const string MESSAGE_CHANGED="MESSAGE_ACCOUNT_CHANGED";

	public const string APP_ID="studio.rendanor.snowman";
	public const string LOCALIZATION_URL ="http://www.localization.example/data-apps/";

	/// <summary>
	/// Cached count of unlocked levels; -1 means not yet computed. It is kept only in memory, and
	/// Reset leaves it as it is.
	/// </summary>
	static int LEVELS_UNLOCKED=-1;
	/// <summary>
	/// Thresholds for unlocked levels, in rising order; UpdateLevelsUnlocked shows how a level
	/// index picks an entry.
	/// </summary>
	public static int[] FREE_LEVELS_COUNTS = new int[] {2, 8};

	static ACCOUNT account=null;

	public static StringLocalized movieURL {
		get{
			return RecordLocalization.getStringLoc("movie_url");
		}
	}

	/// <summary>
	/// Reading the language also creates and loads the account if none exists yet.
	/// </summary>
	public static Language language{
		get{
			if(account==null) account=new ACCOUNT();
			return account.record.language;
		}
	}

	RecordAccount record;
	/// <summary>
	/// Set once a save has been loaded or written; read through Exist.
	/// </summary>
	bool fileExist;
							
	public ACCOUNT(){
		load();
	}

	string getFileName(){
		return "account.save";
	}
	
	public void save(){
		XMLStoreClass.SaveToEncrypted(record, getFileName());
		fileExist = true;
	}

	/// <summary>
	/// A successful load replaces the record. When nothing loads and no record is held yet, as on
	/// first construction, defaults are created and written at once. When a record is already held,
	/// it is kept.
	/// </summary>
	public void load() {
		RecordAccount savedGame = (RecordAccount)XMLStoreClass.LoadFromEncrypted(typeof(RecordAccount), getFileName());
		if(savedGame != null) {
			record=savedGame;
			fileExist = true;
		}
		
		if(record==null){
			create();
			save();
		}
	}
	
	public bool Exist(){
		return fileExist;
	}
	
	public void create() {
		record = new RecordAccount();
		record.money=new Money();
		record.money= new Money{ingame=0};
		
		record.version = RecordAccount.Version.LITE;
		
		record.musicOn = true;
		record.soundOn = true;
		record.microphoneOn = false; // Не нужно про release
		record.xk = false;
	}
	
	/// <summary>
	/// Linear search that returns the first result whose scene_id matches, or null when there is
	/// none or there is no results array.
	/// </summary>
	public RecordResult getRecordResult(string sceneID){
		if(record.results==null) return null;

        foreach (var cur in record.results) {
			if(cur.scene_id==sceneID) return cur;
		}
		return null;
	}
	
	public int getStars(string arena_id){
		RecordResult rr = getRecordResult(arena_id);
		if(rr!=null) {
			return rr.stars;
		}
		return 0;
	}
	
	/// <summary>
	/// Sums stars over all results, skipping null entries and counting a negative value as 0.
	/// </summary>
	public int getStars(){
		int res=0;
		if(record.results==null) return 0;
		foreach (RecordResult r in record.results) {
			if(r!=null) {
				res+= Mathf.Max(0, r.stars);
			}
		}
		return res;
	}

	public int getLevel(){
		int stars=getStars();
		// Integer division gives one level per 9 stars: 0 to 8 stars is level 1, and 20 stars is
		// 1+2 = 3.
		return Mathf.Max(1, 1+Mathf.FloorToInt(stars/9));
	}
	
	/// <summary>
	/// Changes only the in-memory record; the static AddResults saves afterwards.
	/// </summary>
	public void addResults(string scene_id,  int stars){
		RecordResult rr = getRecordResult(scene_id);
		if(rr!=null){
			
			// The best result is kept, so a later 1-star run never lowers an earlier 3.
			rr.stars = Mathf.Max(rr.stars, stars);
			
			// fails_inrow counts consecutive runs with no star and goes back to 0 on any run with
			// a star.
			if(stars < 1) {
				rr.fails_inrow += 1;
			} else {
				rr.fails_inrow = 0;
			}
			
		} else {
			rr = new RecordResult{
				scene_id=scene_id,
				stars=stars,
			};
			// Stamped when the scene's record is first created, with or without stars, as a
			// Windows file time in UTC.
			rr.first_win_time = DateTime.UtcNow.ToFileTimeUtc();
			
			if(stars < 1) {
				rr.fails_inrow = 1;
			} else {
				rr.fails_inrow = 0;
			}
			
			// Добавление
			if(record.results==null) {
				record.results=new RecordResult[]{rr};	
			} else {
				// The array grows by one element per new scene: a copy with room for one more,
				// with the new result last.
				RecordResult[] newres=new RecordResult[record.results.Length+1];
				record.results.CopyTo(newres, 0);
				newres[newres.Length-1]=rr;
				record.results=newres;
			}
		}
	}
	
	/// <summary>
	/// Counts scenes with at least one star; entries with 0 stars and null entries are not counted.
	/// </summary>
	public uint getCompleteSceneCount(){
		if(record.results==null) return 0;
		uint res=0;
		foreach (var r in record.results) {
			if( (r!=null && r.stars>0)){//сцены зачтены, а не первый бонус, как при первоначальной реализации
				res++;
			}
		}
		return res;
	}
	
	public override string ToString(){
		return "ACCOUNT[ money="+record.money+"]";
	}

	static public void AddResults(RecordResult result){
		AddResults(result.scene_id, result.stars);
	}
	
	static public void AddResults(string scene_id, int stars){
		if(account==null) account=new ACCOUNT();
		account.addResults(scene_id, stars);
		account.save();
	}
	
	static public RecordResult GetResults(string scene_id){
		if(account==null) account=new ACCOUNT();
		return account.getRecordResult(scene_id);
	}

	static public int GetFailsInRow(string scene_id) {
		if (account == null) account = new ACCOUNT();
	
		var result = account.getRecordResult (scene_id);

		return result != null ? result.fails_inrow : 0;
	}

	static public int GetLevel(){
		if(account==null) account=new ACCOUNT();
		return account.getLevel();
	}
	
	static public int GetScore(){
		if(account==null) account=new ACCOUNT();
		return account.record.score;
	}

	static public void AddScore(int count){
		if(account==null) account=new ACCOUNT();
		account.record.score+=count;
	}

	static public void AddAward(RecordAward award){
		if(award!=null && award.money!=null) {
			AddMoney(award.money);
		}
	}

	/// <summary>
	/// dMoney.Add is given the current balance, and its result becomes the new balance. The change
	/// is saved and, when a ROOT exists, MESSAGE_CHANGED is sent through its MessageManager.
	/// </summary>
	static public void AddMoney(Money dMoney){
		if(account==null) account=new ACCOUNT();
		account.record.money=dMoney.Add(account.record.money);
		account.save();
		if(ROOT.Root!=null) ROOT.Root.MessageManager(MESSAGE_CHANGED); 
	}

	static public void DecMoney(Money dMoney){
		if(account==null) account=new ACCOUNT();
		// Negates each of the three amounts and goes through AddMoney, so a decrease is also saved
		// and announced.
		AddMoney(new Money{ingame=-dMoney.ingame, real=-dMoney.real, special=-dMoney.special});
	}
	
	static public Money GetMoney(){
		if(account==null) account=new ACCOUNT();
		return account.record.money;
	}
	
	static public uint GetCompleteSceneCount(){
		if(account==null) account=new ACCOUNT();
		return account.getCompleteSceneCount();
	}
	
	static public bool GetXK(){
		if(account==null) account=new ACCOUNT();
		return account.record.xk;
	}
	
	static public bool IsFull() {
		if(account==null) account=new ACCOUNT();
		if(account.record.version == RecordAccount.Version.FULL) return true; return false;
	}
	
	/// <summary>
	/// Unlike SetVersion, this writes the save at once.
	/// </summary>
	static public void SetFull() {
		if(account==null) account=new ACCOUNT();
		account.record.version = RecordAccount.Version.FULL;
		account.save();
	}

	static public RecordAccount.Version GetVersion() {
		if(account==null) account=new ACCOUNT();
		return account.record.version;
	}

	/// <summary>
	/// Sets the version in memory only; it is written by the next save.
	/// </summary>
	static public void SetVersion(RecordAccount.Version version) {
		if(account==null) account=new ACCOUNT();
		account.record.version = version;
	}
	
	/// <summary>
	/// Reward for a run, given the new and previous stars out of 3. When stars rise, each star is
	/// worth money/3 with integer division, and reaching 3 pays the remainder so the total is
	/// money: with money 10, going from 0 to 2 stars gives 3*2 = 6, then 2 to 3 gives 10-3*2 = 4.
	/// Otherwise the run pays stars*money/10, at least 1, so 2 stars of 10 gives 2.
	/// </summary>
	static int GetMoney(int money, int stars, int starsLast){
		if(stars>starsLast){
			int perStars=Mathf.FloorToInt(money/3);
			if(stars<3){
				return perStars*(stars-starsLast);
			}
			return money-perStars*starsLast;
		}
		return Mathf.Max(1, Mathf.FloorToInt(stars*money/10));
	}

	/// <summary>
	/// Splits scoreBase into c1 = scoreBase/3 for each of the first two stars and c2 = the rest for
	/// the third, so a 0-to-3 jump pays all of it. With 10, c1 = 3 and c2 = 4: 0 to 2 stars pays 6,
	/// 1 to 3 pays 3+4 = 7, and 2 to 3 pays 4. Without new stars it pays stars*scoreBase/9, so 3
	/// stars of 10 gives 3.
	/// </summary>
	static int GetScore(int scoreBase, int stars, int starsLast){
		int c1=Mathf.FloorToInt(scoreBase/3);
		int c2=scoreBase-c1*2;
		if(stars>starsLast){
			int delta=stars-starsLast;
			if(delta==3) return scoreBase;
			if(stars<3){
				if(delta<2) return c1;
				if(delta<3) return  c1*2;
			}else{
				if(delta==1) return c2;
				if(delta==2) return  c1+c2;
			}
		}
		return Mathf.FloorToInt(stars*scoreBase/9);
	}
	
	/// <summary>
	/// Same split as GetMoney, but a run without new stars gives no items.
	/// </summary>
	static int GetItemCount(int count, int stars, int starsLast){
		if(stars>starsLast){
			int perStars=Mathf.FloorToInt(count/3);
			if(stars<3){
				return perStars*(stars-starsLast);
			}
			return count-perStars*starsLast;
		}
		return 0;
	}

	static public int GetStars(string arend_id){
		if(account==null) account=new ACCOUNT();
		return account.getStars(arend_id);
	}

	static public int GetStars(){
		if(account==null) account=new ACCOUNT();
		return account.getStars();
	}

	static public bool GetMusicState() {
		if(account==null) account=new ACCOUNT();
		return account.record.musicOn;
	}
	
	static public void SetMusicState(bool on) {
		if(account==null) account=new ACCOUNT();
		account.record.musicOn=on;
	}
	
	static public bool GetSoundState() {
		if(account==null) account=new ACCOUNT();
		return account.record.soundOn;
	}
	
	static public void SetSoundState(bool on) {
		if(account==null) account=new ACCOUNT();
		account.record.soundOn=on;
	}
	
	static public void SetLanguage(Language language) {
		if(account==null) account=new ACCOUNT();
		account.record.language=language;
	}


    /// <summary>
    /// Sum of second, minute, hour and day of month in seconds: day 2 at 01:00:05 gives 2*86400 +
    /// 3600 + 5 = 176405.
    /// </summary>
    static private float getSeconds(DateTime dateTime)
    {
        return dateTime.Second + dateTime.Minute * 60.0f + dateTime.Hour * 60f*60.0f
            + dateTime.Day * 60f * 60.0f * 24.0f;
    }

    /// <summary>
    /// Counts results with at least one star, the same stars &gt; 0 test as GetCompleteSceneCount,
    /// but returns int.
    /// </summary>
    static public int GetSolvedNumber() {
		int res=0;
		
		if(account==null) account=new ACCOUNT();
		if(account.record.results==null) return 0;
		
		foreach (RecordResult r in account.record.results) {
			if(r.stars>0) res+=1;
		}
		
		return res;
	}

    /// <summary>
    /// Returns the stored array itself, so changing its elements changes the record.
    /// </summary>
    static public int[] GetPuzzle() {
		if(account==null) account=new ACCOUNT();
		return account.record.puzzle_ixs;
	}

    static public void SetPuzzle(int[] puzzle_ixs)
    {
      if (account == null) account = new ACCOUNT();
      account.record.puzzle_ixs = puzzle_ixs;
    }

    /// <summary>
    /// Computed on the first call, then served from the cache until SetLevelsUnlocked or
    /// UpdateLevelsUnlocked changes it.
    /// </summary>
    static public int GetLevelsUnlocked() {
		if(LEVELS_UNLOCKED<0) UpdateLevelsUnlocked();
		return LEVELS_UNLOCKED;
	}

	static public void UpdateLevelsUnlocked() {
		if(account==null) account=new ACCOUNT();
		// A negative last index falls back to the highest index taken from the level count.
		int maxLevelIndex=LEVELS.GetLastLevelIndex();
		if(maxLevelIndex>=0){
			UpdateLevelsUnlocked(maxLevelIndex);
		}else{
			UpdateLevelsUnlocked(LEVELS.GetLevelsCount()-1);
		}
	}

	/// <summary>
	/// Finds the last threshold, leaving out the final entry, that maxLevelIndex exceeds, and
	/// unlocks the entry after it; if none is exceeded, the first entry is used. With {2, 8}, an
	/// index of 2 or less unlocks 2, and an index of 3 or more unlocks 8.
	/// </summary>
	static public void UpdateLevelsUnlocked(int maxLevelIndex) {
		int n=0;
		for (int i = 0; i < FREE_LEVELS_COUNTS.Length - 1; i++) {
			if(maxLevelIndex>FREE_LEVELS_COUNTS[i]) {
				n=i+1;
			}
		}
		SetLevelsUnlocked(FREE_LEVELS_COUNTS[n]);
	}

	/// <summary>
	/// True when more levels than the first threshold are unlocked and the version is not FULL.
	/// </summary>
	static public bool IsAdsAvailable() {
		if (GetLevelsUnlocked() > FREE_LEVELS_COUNTS[0] && GetVersion() != RecordAccount.Version.FULL)
			return true;
		return false;
	}

	static public void SetLevelsUnlocked(int n) {
		LEVELS_UNLOCKED=n;
	}

	/// <summary>
	/// FULL never shows ads and LITE always does; any other version shows them only when more
	/// levels than the first threshold are unlocked.
	/// </summary>
	static public bool IsAdsMode() {
		if (GetVersion() == RecordAccount.Version.FULL) return false;
		if (GetVersion() == RecordAccount.Version.LITE) return true;
        if (GetLevelsUnlocked() > FREE_LEVELS_COUNTS[0]) return true;
        return false;
	}

	static public bool GetMicState() {
		if(account==null) account=new ACCOUNT();
		return account.record.microphoneOn;
	}

	static public void SetMicState(bool state) {
		if(account==null) account=new ACCOUNT();
		account.record.microphoneOn=state;
	}

	static public void Save(){
		if(account==null) account=new ACCOUNT();
		account.save();
	}
	
	/// <summary>
	/// Drops the cached account so the next static call reloads it from the save file; changes not
	/// yet saved are lost.
	/// </summary>
	static public void Reset(){
		if(account!=null) account = null;
	}
}
