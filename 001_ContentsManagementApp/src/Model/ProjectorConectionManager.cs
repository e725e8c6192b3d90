/*
 * Connects to one projector, checks that it can take a project, replaces the project registered on
 * it over HTTP, and also wraps a projector search service. A caller resets state with
 * UploadInitialize. ConnectionProjector then builds the shared httpConectionService, picks https
 * or http, stores the API version and sets digest credentials. CheckUploadAvailability and
 * UploadProject depend on that client and version, and UploadProject's progress math divides by
 * the TotalUploadSize that CheckUploadAvailability computes. Failures surface as
 * ProjectorConnectionException or ProjectorUploadException carrying a status enum, while
 * cancellation sets a flag polled between steps and cancels the token given to each request.
 */
using ContentsManagementApp;
using ContentsManagementApp.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace ContentsManagementApp.Model {
  /// <summary>
  /// プロジェクター接続関連クラス
  /// </summary>
  public class ProjectorConectionManager {
  /// <summary>
  /// プロジェクター接続関連のエラー種別
  /// </summary>
  public enum ConnectionExceptionStatus {
    /// <summary>
    /// プロジェクターへの認証失敗
    /// </summary>
    AuthenticationError = 0,
    /// <summary>
    /// コンテンツ再生をOFFに設定している
    /// </summary>
    ContentsPlaybackOFF,
    /// <summary>
    /// スケジュール再生をOFFに設定している
    /// </summary>
    SignageOFF,
    /// <summary>
    /// プロジェクターがPower OFF状態
    /// </summary>
    PowerOFF,
    /// <summary>
    /// その他のHttpエラー
    /// </summary>
    OtherHttpError
  }
  /// <summary>
  /// データアップロード関連のエラー種別
  /// </summary>
  public enum UploadExceptionStatus {
    /// <summary>
    /// USBメモリが挿入されていない等、読込み・書込みエラー等が発生
    /// </summary>
    ExternalStorageError = 0,
    /// <summary>
    /// 空容量不足
    /// </summary>
    InsufficientMemoryError,
    /// <summary>
    /// 対応コーデック無し
    /// </summary>
    NoSupportCodec,
    /// <summary>
    /// その他アップロードエラー
    /// </summary>
    OtherUploadError
  }

  /// <summary>
  /// プロジェクター接続時の例外
  /// </summary>
  public class ProjectorConnectionException : Exception {
    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="_sender">ソース</param>
    /// <param name="_message">エラーメッセージ</param>
    /// <param name="_connectionExceptionStatus">エラー種別</param>
    public ProjectorConnectionException(object _sender, string _message, ConnectionExceptionStatus _connectionExceptionStatus) : base(_message) {
      // Both properties are get-only, so they can be set only here; a catch block can switch on
      // connectionExceptionStatus while Message keeps the short status text passed to the base
      // class.
      sender = _sender;
      connectionExceptionStatus = _connectionExceptionStatus;
    }
    /// <summary>
    /// 例外のソース
    /// </summary>
    public object sender { get; }
    /// <summary>
    /// エラー種別
    /// </summary>
    public ConnectionExceptionStatus connectionExceptionStatus { get; }
  }

  /// <summary>
  /// データアップロード時の例外
  /// </summary>
  public class ProjectorUploadException : Exception {
    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="_sender">ソース</param>
    /// <param name="_message">エラーメッセージ</param>
    /// <param name="_uploadExceptionStatus">エラー種別</param>
    public ProjectorUploadException(object _sender, string _message, UploadExceptionStatus _uploadExceptionStatus) : base(_message) {
      // Same pattern as the connection exception: the upload status enum, not the message text,
      // tells catchers which upload check failed.
      sender = _sender;
      uploadExceptionStatus = _uploadExceptionStatus;
    }
    /// <summary>
    /// 例外のソース
    /// </summary>
    public object sender { get; }
    /// <summary>
    /// アップロードエラー種別
    /// </summary>
    public UploadExceptionStatus uploadExceptionStatus { get; }
  }

  // プロジェクター接続を行うクラス
  private HttpConectionService httpConectionService;

    /// <summary>
    /// アップロード要キャンセル
    /// </summary>
    private bool isCancelUpload { get; set; }

    /// <summary>
    /// 検索要キャンセル
    /// </summary>
    private bool isCancelSearch { get; set; }

    /// <summary>
    /// プロジェクター検索状態
    /// </summary>
    public SearchProjectorState SearchState { get; private set; }


    /// <summary>
    /// Created by PjSearchInitialize; StartAutoSearch, StartPjManualSearch, StopPjSearch and
    /// PjSearchUnInitialize all dereference it, so PjSearchInitialize must run before any of them.
    /// </summary>
    private CEconSearchMgr econSearchService;


    /// <summary>
    /// プログレスバーのステータス値を保持する変数
    /// </summary>
    private int _progressPermille;

    /// <summary>
    /// アップロード対象の総サイズ（Bytes）
    /// </summary>
    private long TotalUploadSize;

    /// <summary>
    /// アップロード済みサイズ（Bytes）
    /// </summary>
    private long UploadedSize;

    /// <summary>
    /// プロジェクター接続状態検索プロジェクターのキャンセル用 Token
    /// </summary>
    private CancellationTokenSource cancelToken = new CancellationTokenSource();


    /// <summary>
    /// コンストラクタ
    /// </summary>
    public ProjectorConectionManager() {
      // Both cancel flags start cleared; isCancelUpload is cleared again by UploadInitialize, and
      // isCancelSearch by CallbackSearchEnd once it has consumed a search cancel.
      isCancelSearch = false;
      isCancelUpload = false;
    }


    /// <summary>
    /// プログレスバーのステータス値を取得、設定する
    /// </summary>
    public int ProgressPermille {
      // Value is in thousandths: 0 at reset, 20 when UploadProject starts, 40 and 60 at
      // ExecuteUpload milestones, then 60 up to 1000 from UpdateProgressValue.
      get => _progressPermille;
      set {
        // ProgressChanged fires only on an actual change, so assigning the current value again,
        // such as UploadInitialize when progress is already 0, raises no event.
        if (_progressPermille != value) {
          _progressPermille = value;
          // Raised synchronously inside the setter, on whichever thread assigns the value.
          ProgressChanged?.Invoke(this, EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// ProgressPermille に変更があった事を通知
    /// </summary>
    public event EventHandler ProgressChanged;

    /// <summary>
    /// アップロード目標/完了サイズを初期化する
    /// </summary>
    public void UploadInitialize() {
      // Call before each upload: it clears the cancel flag left by CancelUploadAsync and zeroes
      // the byte counter that UpdateProgressValue accumulates; TotalUploadSize is left for
      // CheckUploadAvailability to set.
      isCancelUpload = false;
      UploadedSize = 0;
      ProgressPermille = 0;
    }

    /// <summary>
    /// 非同期キャンセル指示
    /// </summary>
    public void CancelUploadAsync() {
      // The flag is polled between upload steps and inside the per-file loops, which then return
      // quietly without an exception; the token is the one passed to every HTTP call, so requests
      // already in progress are signalled too.
      isCancelUpload = true;
      cancelToken.Cancel();
    }

    /// <summary>
    /// プロジェクターへの接続
    /// </summary>
    /// <param name="_dstProjectorInfo">アップロード先プロジェクター情報</param>
    /// <returns>true: 接続成功, false: キャンセルまたは認証失敗</returns>
    public async Task<bool> ConnectionProjector(NetworkProjectorInfo _dstProjectorInfo) {
      //　既にキャンセル指示が上がっている場合は、処理を継続しない
      if (isCancelUpload) {
        // False is returned both for cancellation and for a 401 from CheckProjectorStatus, so the
        // result alone does not tell the two apart; every other failure arrives as an exception.
        return false;
      }
      //httpクライアントを作成
      httpConectionService = new HttpConectionService();

      ///  Digest認証用情報の作成  ///
      //　既にキャンセル指示が上がっている場合は、処理を継続しない
      if (isCancelUpload) {
        return false;
      }
      //プロジェクターとの接続チェック（http/https）、併せてHttpクライアントを更新
      await CheckConnectionProtocol(_dstProjectorInfo);
      //　既にキャンセル指示が上がっている場合は、処理を継続しない
      if (isCancelUpload) {
        // Order matters: protocol detection builds the client, CheckApiVersion stores the version
        // that every /lighting/api path needs, and SetAuthenticateDigest is applied only after
        // both probes.
        return false;
      }
      //APIバージョンの取得および使用可能なバージョンのチェック
      await CheckApiVersion(_dstProjectorInfo);
      //Digest認証用パスワードを作成し、認証情報にセット
      httpConectionService.SetAuthenticateDigest(_dstProjectorInfo);
      //　既にキャンセル指示が上がっている場合は、処理を継続しない
      if (isCancelUpload) {
        return false;
      }
      //プロジェクターのステータスをチェックする
      if (!await CheckProjectorStatus()) {
        // CheckProjectorStatus returns false only for 401; other HTTP errors and a projector whose
        // power is not ON throw ProjectorConnectionException instead.
        return false;
      }
      return true;
    }
    /// <summary>
    /// プロジェクターへのデータアップロード
    /// </summary>
    /// <param name="_dstProjectorInfo">アップロード先プロジェクター情報</param>
    /// <param name="_srcProjRootFolder">アップロード対象プロジェクトフォルダ</param>
    public async Task UploadProject(NetworkProjectorInfo _dstProjectorInfo, string _srcProjRootFolder) {
      //　既にキャンセル指示が上がっている場合は、処理を継続しない
      if (isCancelUpload) {
        // Nothing is sent when already cancelled. UploadProject does not call
        // CheckUploadAvailability itself, yet UpdateProgressValue divides by the TotalUploadSize
        // that method sets, so it must run first on the same folder.
        return;
      }

      ///  プロジェクターへのデータアップロード  ///
      //  アップロードの進捗表示をスタート
      ProgressPermille = 20;
      // アップロード処理の実施
      await ExecuteUpload(_srcProjRootFolder, _dstProjectorInfo);
    }

    /// <summary>
    /// プロジェクターとの接続チェック（http/https）、併せてHttpクライアントを更新
    /// </summary>
    /// <param name="dstProjectorInfo">アップロード先プロジェクター情報</param>
    private async Task CheckConnectionProtocol(NetworkProjectorInfo dstProjectorInfo) {
      //https://からチェックする
      httpConectionService.Protocol = "https://";
      // Each attempt sets Protocol, rebuilds the client with CreateClient and requests the empty
      // root path.
      httpConectionService.CreateClient(dstProjectorInfo);
      var response = await httpConectionService.GetAsync("", cancelToken);
      // The http retry happens only when the https request did not complete at the transport
      // level; an https reply that completes with, say, 404 skips the retry and fails the check
      // below.
      if (response.ResponseStatus != RestSharp.ResponseStatus.Completed) {
        //失敗したらhttp://から再度チェックする
        httpConectionService.Protocol = "http://";
        httpConectionService.CreateClient(dstProjectorInfo);
        response = await httpConectionService.GetAsync("", cancelToken);
      }
      //secure/http接続エラーチェック
      if ((response.ResponseStatus != RestSharp.ResponseStatus.Completed) || (response.StatusCode != HttpStatusCode.OK)) {
        // Whichever scheme is left in Protocol is kept for all later calls; a root response that
        // is not completed or not 200 ends the connection as OtherHttpError.
        throw new ProjectorConnectionException(this, "ConnectStatus: Failed", ConnectionExceptionStatus.OtherHttpError);
      }
    }

    /// <summary>
    /// プロジェクターのAPIバージョンが使用可能かチェックする
    /// </summary>
    /// <param name="dstProjectorInfo">アップロード先プロジェクター情報</param>
    private async Task CheckApiVersion(NetworkProjectorInfo dstProjectorInfo) {
      // The status code alone selects the outcome; only a 200 body is parsed.
      var response = await httpConectionService.GetAsync("/lighting-info/api/version", cancelToken);
      // ステータスコード評価
      switch(response.StatusCode) {
        // 403番はコンテンツ再生がOFFで有るため、apiバージョンの取得ができない
        case HttpStatusCode.Forbidden:
          // 403 maps to ContentsPlaybackOFF and 404 to SignageOFF; any code other than 200 aborts
          // the connection with an exception.
          throw new ProjectorConnectionException(this, "ConnectStatus: Failed", ConnectionExceptionStatus.ContentsPlaybackOFF);
        // 200番はプロジェクターサポート対象プロファイルのApiバージョン情報取得完了
        case HttpStatusCode.OK:
          // The version string from the JSON body becomes the segment in every later
          // '/lighting/api/' path; a version 'v2' gives '/lighting/api/v2/pj'.
          PjAPIVersion pjApiVersion = JsonConvert.DeserializeObject<PjAPIVersion>(response.Content);
          // 取得したバージョンを採用
          httpConectionService.ApiVersion = pjApiVersion.version;
          break;
        // 404番はスケジュール再生がOFFで有るため、apiバージョンの取得ができない
        case HttpStatusCode.NotFound:
          throw new ProjectorConnectionException(this, "ConnectStatus: Failed", ConnectionExceptionStatus.SignageOFF);
        // 上記以外は、その他のHttpエラー
        default:
          throw new ProjectorConnectionException(this, "ConnectStatus: Failed", ConnectionExceptionStatus.OtherHttpError);
      }
    }

    /// <summary>
    /// プロジェクターのステータスをチェックする
    /// </summary>
    /// <returns>true: Power ON, false: 認証失敗</returns>
    private async Task<bool> CheckProjectorStatus() {
      // Uses the ApiVersion stored by CheckApiVersion. This is the first request after
      // SetAuthenticateDigest, which is why 401 is handled here as an authentication failure.
      var pjBaseUrl = "/lighting/api/" + httpConectionService.ApiVersion;
      var response = await httpConectionService.GetAsync(pjBaseUrl + "/pj", cancelToken);
      // 認証失敗の場合、認証NGを返す
      if (response.StatusCode == HttpStatusCode.Unauthorized) {
        return false;
      }
      // HTTPエラーの場合、throwで返す
      if (response.StatusCode != HttpStatusCode.OK) {
        throw new ProjectorConnectionException(this, "ConnectStatus: Failed", ConnectionExceptionStatus.OtherHttpError);
      }
      // power OFFの場合はthrowで返す
      if (JsonConvert.DeserializeObject<PJStatus>(response.Content).power != "ON") {
        // The power field must equal exactly "ON" under ordinal, case-sensitive comparison; any
        // other value, null included, is treated as powered off.
        throw new ProjectorConnectionException(this, "UploadStatus: Failed", ConnectionExceptionStatus.PowerOFF);
      }
      return true;
    }

    /// <summary>
    /// アップロード先プロジェクターへの転送可否確認
    /// </summary>
    /// <param name="_srcProjRootFolder">アップロード対象プロジェクトフォルダ</param>
    /// <param name="_uploadProjector">アクセス・アップロード先投影機情報</param>
    public async Task CheckUploadAvailability(string _srcProjRootFolder, NetworkProjectorInfo _uploadProjector) {
      // Relies on httpConectionService and ApiVersion from ConnectionProjector, so it must run
      // after a successful connection and before UploadProject.
      var pjBaseUrl = "/lighting/api/" + httpConectionService.ApiVersion;
      var response = await httpConectionService.GetAsync(pjBaseUrl + "/storage-ex", cancelToken);
      if(response.StatusCode != HttpStatusCode.OK) {
        throw new ProjectorConnectionException(this, "ConnectStatus: Failed", ConnectionExceptionStatus.OtherHttpError);
      }
      PjStorageStatus pjStorageStatus = JsonConvert.DeserializeObject<PjStorageStatus>(response.Content);
      // プロジェクター側のストレージ上にUSBメモリが挿入されていない等、読込み・書込みエラー等が発生している
      if (!pjStorageStatus.exist || pjStorageStatus.writeProtect) {
        // A missing or write-protected storage device rejects the upload before any size work is
        // done.
        throw new ProjectorUploadException(this, "UploadStatus: Failed", UploadExceptionStatus.ExternalStorageError);
      }
      // TotalUploadSize set here is the divisor UpdateProgressValue uses later, so this check also
      // prepares the progress bar.
      DirectoryInfo srcDirInfo = new DirectoryInfo(_srcProjRootFolder);
      // アップロード対象サイズの計算
      TotalUploadSize = GetDirectorySize(srcDirInfo);
      // 空容量不足
      if (pjStorageStatus.available + pjStorageStatus.projectSize < (ulong)TotalUploadSize) {
        // Space already used by the current project counts as available, and the local total is
        // cast to ulong for the comparison. Example: available 500 MB plus projectSize 300 MB is
        // 800 MB, so a 700 MB folder passes and a 900 MB folder throws.
        throw new ProjectorUploadException(this, "UploadStatus: Failed", UploadExceptionStatus.InsufficientMemoryError);
      }
      // プロジェクター側のPjサポート対象mp4(H.264/H.265)判定
      bool pjSupportMp4 = await CheckPjMp4Support(_uploadProjector);
      // The project file is read only to learn its movie format; CheckPjMp4Support above clears
      // and then restores digest credentials around its request.
      AutoStartSfc autoStart = new AutoStartSfc(_srcProjRootFolder);
      ProjectInfo projectInfo = autoStart.Import();
      PjSupportCodec pjSupportCodec = JsonConvert.DeserializeObject<PjSupportCodec>(response.Content);
      // 動画プロジェクトのコーデックがmp4のみで、かつ、プロジェクター側がサポートしていないならエラー
      if ((projectInfo.MovieType.FormatID == AcceptableMovieFormat.MP4_only) && (!pjSupportMp4)) {
        // Only MP4_only projects are blocked on a projector without h.264/h.265 support; other
        // formats pass even when pjSupportMp4 is false.
        throw new ProjectorUploadException(this, "UploadStatus: Failed", UploadExceptionStatus.NoSupportCodec);
      }
    }

    /// <summary>
    /// プロジェクター側のPjサポート対象mp4(H.264/H.265)判定
    /// </summary>
    /// <param name="_uploadProjector">アクセス・アップロード先投影機情報</param>
		/// <returns>true: 対応, false: 非対応</returns>
    public async Task<bool> CheckPjMp4Support(NetworkProjectorInfo _uploadProjector) {
      // プロジェクターのサポートコーデック判定を行うGetメソッドは認証無しのため、digest認証情報をkill
      httpConectionService.UnsetAuthenticateDigest();
      // Credentials were cleared just above because this endpoint is queried without
      // authentication; they are restored at the end with the same projector info.
      var response = await httpConectionService.GetAsync("/lighting-info/api/support-codec", cancelToken);
      // プロジェクターの認証状態が「使用」になっているとこのチェック処理は失敗する
      if (response.StatusCode != HttpStatusCode.OK) {
        // A non-200 response throws before SetAuthenticateDigest runs again, so the client stays
        // without digest credentials until a later call sets them.
        throw new ProjectorConnectionException(this, "ConnectStatus: Failed", ConnectionExceptionStatus.OtherHttpError);
      }
      bool pjSupportMp4 = false;
      PjSupportCodec pjSupportCodec = JsonConvert.DeserializeObject<PjSupportCodec>(response.Content);
      // サポート：h.264_h.265
      if (!string.IsNullOrEmpty(pjSupportCodec.supportCodec) && (pjSupportCodec.supportCodec == "h.264_h.265")) {
        // Support is reported only for the exact string "h.264_h.265"; null, empty or any other
        // value yields false.
        pjSupportMp4 = true;
      } else {
        pjSupportMp4 = false;
      }
      httpConectionService.SetAuthenticateDigest(_uploadProjector);
      return pjSupportMp4;
    }

    /// <summary>
    /// プロジェクターへのデータアップロード処理の実施
    /// </summary>
    /// <param name="_srcProjRootFolder">送信対象のプロジェクトフォルダのパス</param>
    /// <param name="_dstProjectorInfo">アップロード先プロジェクター情報</param>
    private async Task ExecuteUpload(string _srcProjRootFolder, NetworkProjectorInfo _dstProjectorInfo) {
      // Built once and shared by every step below; ApiVersion must already be set by
      // ConnectionProjector.
      var pjBaseUrl = "/lighting/api/" + httpConectionService.ApiVersion;
      ///  プロジェクターの再生停止  ///
      // スケジュールの切替え（→コンテンツ）
      await ChangeSignageSource(pjBaseUrl);
      //　既にキャンセル指示が上がっている場合は、処理を継続しない
      if (isCancelUpload) {
        // Each cancel check returns normally and leaves the projector in whatever state the
        // finished steps produced; nothing is restored.
        return;
      }
      // 時間割設定を実行中なら停止（無効化）する
      if (await GetPjTimeTableStatus(pjBaseUrl)) {
        // The timetable is disabled only when the projector reports it as enabled, so no PUT is
        // sent otherwise.
        await DisablePjTimeTable(pjBaseUrl);
      }
      //　既にキャンセル指示が上がっている場合は、処理を継続しない
      if (isCancelUpload) {
        return;
      }
      // プロジェクターの進捗表示を更新
      ProgressPermille = 40;
      // プロジェクターで選択されているプレイリストを選択解除
      await StopPlaylist(pjBaseUrl);
      // プロジェクターで登録された時間割を削除
      await DeleteTimetable(pjBaseUrl);
      // プロジェクターで登録されたリモコン割り当てを削除
      await DeleteRemoconInfo(pjBaseUrl);
      // プロジェクターで登録されたプレイリスト情報を削除
      await DeletePlaylistInfo(pjBaseUrl);
      // プロジェクターで登録されたFilter情報を削除
      await DeleteFilterInfo(pjBaseUrl);
      //　既にキャンセル指示が上がっている場合は、処理を継続しない
      if (isCancelUpload) {
        return;
      }

      ///  プロジェクターへのデータ送信  ///
      // アップロード対象フォルダのプロジェクトファイルからプロジェクトタイプ取得
      AutoStartSfc srcAutoStart = new AutoStartSfc(_srcProjRootFolder);
      // The project file is read again here instead of reusing CheckUploadAvailability's result;
      // its movie format drives both the media list and which registered media get deleted.
      ProjectInfo srcProjectInfo = srcAutoStart.Import();
      // プロジェクトタイプの取得
      AcceptableMovieFormat projectType = srcProjectInfo.MovieType.FormatID;
      // プロジェクター側のPjサポート対象mp4(H.264/H.265)判定
      bool pjSupportMp4 = await CheckPjMp4Support(_dstProjectorInfo);
      // プロジェクターに送る動画リストの作成
      var uploadPjMediaList = CreateUploadPjMediaList(_srcProjRootFolder, projectType, pjSupportMp4);
      // プロジェクターの登録情報から、プロジェクター登録済の動画リストを取得
      var pjMediaList = await GetPjMediaInfo(pjBaseUrl);
      // プロジェクターに送る動画リストとプロジェクターの登録済動画リストを比較し、同一動画のMediaId情報リストを作成する
      var sameMediaIdList = GetSameMediaIdList(uploadPjMediaList, pjMediaList.datas);
      // プロジェクター登録情報の登録済mediaの取得数が1以上であれば、プロジェクターから消去する
      if (pjMediaList.totalMediaCount > 0) {
        // Deletion works on the projector's current list: for MP4_only projects every media is
        // removed, otherwise only media whose id and file name match the upload list survive, and
        // UploadMedia later skips them.
        await DeleteMediaInfo(pjBaseUrl, pjMediaList.datas, sameMediaIdList, projectType);
      }
      //　既にキャンセル指示が上がっている場合は、処理を継続しない
      if (isCancelUpload) {
        return;
      }
      // プロジェクターの進捗表示を更新
      ProgressPermille = 60;
      // Config情報のアップロード
      var pjProjectInfo = await UploadProjectInfo(pjBaseUrl, _srcProjRootFolder, pjSupportMp4);
      // Group情報のアップロード
      await UploadGroupInfo(pjBaseUrl, _srcProjRootFolder);
      //　既にキャンセル指示が上がっている場合は、処理を継続しない
      if (isCancelUpload) {
        return;
      }
      // Filter情報のアップロード
      await UploadCustomFilter(pjBaseUrl, _srcProjRootFolder);
      //　既にキャンセル指示が上がっている場合は、処理を継続しない
      if (isCancelUpload) {
        return;
      }
      // メディア情報のアップロード
      await UploadMedia(pjBaseUrl, _srcProjRootFolder, uploadPjMediaList, sameMediaIdList, projectType);
      //　既にキャンセル指示が上がっている場合は、処理を継続しない
      if (isCancelUpload) {
        // UploadPlaylist needs the resolution from the ProjectInfo returned by UploadProjectInfo,
        // so the config upload must stay before it.
        return;
      }
      // プレイリスト情報のアップロード
      await UploadPlaylist(pjBaseUrl, _srcProjRootFolder, pjProjectInfo.Resolution);
      // Remocon情報のアップロード
      await UploadRemoconSetting(pjBaseUrl, _srcProjRootFolder);
      // Timetable情報のアップロード
      await UploadTimetable(pjBaseUrl, _srcProjRootFolder);
      ///  プロジェクターのリロード  ///
      await ReloadProject(pjBaseUrl);
    }

    #region ▼ 再生停止処理用メソッド
    
    /// <summary>
    /// プロジェクターのスケジュールの切替え（→コンテンツ）
    /// </summary>
    /// <param name="pjBaseUrl">プロジェクターの専用API叩き台URL</param>
    private async Task ChangeSignageSource(string pjBaseUrl) {
      // The source is switched by name: the entry whose sourceId equals signageSourceId is looked
      // up and its name is sent back unchanged.
      var response = await httpConectionService.GetAsync(pjBaseUrl + "/pj/sources", cancelToken);
      if (response.StatusCode != HttpStatusCode.OK) {
        // Upload errors embed the method, path and received status in the message, for example
        // "([GET]/pj/sources ->NotFound)".
        throw new ProjectorUploadException(this, $@"UploadStatus: Failed ([GET]/pj/sources ->{response.StatusCode})",
            UploadExceptionStatus.OtherUploadError);
      }
      //プロジェクターのSourceリストからスケジュール再生Sourceを取得する
      string sourceName = null;
      PjSourceList_V2 pjSourceList = JsonConvert.DeserializeObject<PjSourceList_V2>(response.Content);
      // Linear search that stops at the first match; if none matches, sourceName stays null and
      // the PUT below carries a null source.
      for (int cnt = 0; cnt < pjSourceList.sources.Count; cnt++) {
        if (pjSourceList.sources[cnt].sourceId == pjSourceList.signageSourceId) {
          sourceName = pjSourceList.sources[cnt].name;
          break;
        }
      }
      PJStatus pjStatus = new PJStatus() {
        source = sourceName
      };
      //Sourceリストから取得したスケジュール再生Sourceをプロジェクターに設定する（リストから取得した名称をそのまま使用する）
      var jsonString = JsonConvert.SerializeObject(pjStatus);
      response = await httpConectionService.PutAsync(pjBaseUrl + "/pj/source", jsonString, cancelToken);
      if (response.StatusCode != HttpStatusCode.OK) {
        throw new ProjectorUploadException(this, $@"UploadStatus: Failed ([PUT]/pj/source ->{response.StatusCode})",
            UploadExceptionStatus.OtherUploadError);
      }
    }

    /// <summary>
    /// プロジェクターの時間割設定を実行中かのチェック
    /// </summary>
    /// <param name="pjBaseUrl">プロジェクターの専用API叩き台URL</param>
    /// <returns>true: 実行中, false: 停止中</returns>
    private async Task <bool> GetPjTimeTableStatus(string pjBaseUrl) {
      // Returns the enabled flag from the timetable status so ExecuteUpload can decide whether
      // DisablePjTimeTable is needed.
      var response = await httpConectionService.GetAsync(pjBaseUrl + "/timetable", cancelToken);
      if (response.StatusCode != HttpStatusCode.OK) {
        throw new ProjectorUploadException(this, $@"UploadStatus: Failed ([GET]/timetable ->{response.StatusCode})",
            UploadExceptionStatus.OtherUploadError);
      }
      return JsonConvert.DeserializeObject<PjTimetableStatus>(response.Content).enabled;
    }

    /// <summary>
    /// プロジェクターの時間割設定を無効化する
    /// </summary>
    /// <param name="pjBaseUrl">プロジェクターの専用API叩き台URL</param>
    private async Task DisablePjTimeTable(string pjBaseUrl) {
      // Sends only enabled = false; UploadTimeTableSetting uses the same endpoint and payload
      // shape with a caller-chosen flag.
      var jsonString = JsonConvert.SerializeObject(new PjTimetableStatus {
        enabled = false
      });
      var response = await httpConectionService.PutAsync(pjBaseUrl + "/timetable", jsonString, cancelToken);
      if (response.StatusCode != HttpStatusCode.OK) {
        throw new ProjectorUploadException(this, $@"UploadStatus: Failed ([PUT]/timetable ->{response.StatusCode})",
            UploadExceptionStatus.OtherUploadError);
      }
    }
    
    /// <summary>
    /// プロジェクターのプレイリストの停止
    /// </summary>
    /// <param name="pjBaseUrl">プロジェクターの専用API叩き台URL</param>
    private async Task StopPlaylist(string pjBaseUrl) {
      // A null playlistId in the body deselects the current playlist before its data is deleted
      // further on.
      var jsonString = JsonConvert.SerializeObject(new PjPlaylistInfo() {
        playlistId = null
      });
      var response = await httpConectionService.PutAsync(pjBaseUrl + "/playlists/current", jsonString, cancelToken);
      if (response.StatusCode != HttpStatusCode.OK) {
        throw new ProjectorUploadException(this, $@"UploadStatus: Failed ([PUT]/playlists/current ->{response.StatusCode})",
            UploadExceptionStatus.OtherUploadError);
      }
    }

    /// <summary>
    /// プロジェクターで登録された時間割を削除
    /// </summary>
    /// <param name="pjBaseUrl">プロジェクターの専用API叩き台URL</param>
    private async Task DeleteTimetable(string pjBaseUrl) {
      // DELETE calls here expect 204 NoContent, not 200; any other status, 200 included, throws.
      var response = await httpConectionService.DeleteAsync(pjBaseUrl + "/timetable/all", cancelToken);
      if (response.StatusCode != HttpStatusCode.NoContent) {
        throw new ProjectorUploadException(this, $@"UploadStatus: Failed ([DELETE]/timetable/all ->{response.StatusCode})",
            UploadExceptionStatus.OtherUploadError);
      }
    }

    /// <summary>
    /// プロジェクターで登録されたリモコン規定を削除
    /// </summary>
    /// <param name="pjBaseUrl">プロジェクターの専用API叩き台URL</param>
    private async Task DeleteRemoconInfo(string pjBaseUrl) {
      // Remote-control assignments are cleared with a PUT carrying a null playlistId rather than
      // with DELETE, so success here is 200.
      var jsonString = JsonConvert.SerializeObject(new PjPlaylistInfo() {
        playlistId = null
      });
      var response = await httpConectionService.PutAsync(pjBaseUrl + "/remocon/all", jsonString, cancelToken);
      if (response.StatusCode != HttpStatusCode.OK) {
        throw new ProjectorUploadException(this, $@"UploadStatus: Failed ([PUT]/remocon/all(null) ->{response.StatusCode})",
            UploadExceptionStatus.OtherUploadError);
      }
    }

    /// <summary>
    /// プロジェクターで登録されたプレイリスト情報を削除
    /// </summary>
    /// <param name="pjBaseUrl">プロジェクターの専用API叩き台URL</param>
    private async Task DeletePlaylistInfo(string pjBaseUrl) {
      // Runs after StopPlaylist has deselected the current playlist earlier in ExecuteUpload.
      var response = await httpConectionService.DeleteAsync(pjBaseUrl + "/playlists/all", cancelToken);
      if (response.StatusCode != HttpStatusCode.NoContent) {
        throw new ProjectorUploadException(this, $@"UploadStatus: Failed ([DELETE]/playlists/all ->{response.StatusCode})",
            UploadExceptionStatus.OtherUploadError);
      }
    }

    /// <summary>
    /// プロジェクターで登録されたフィルター情報を削除
    /// </summary>
    /// <param name="pjBaseUrl">プロジェクターの専用API叩き台URL</param>
    private async Task DeleteFilterInfo(string pjBaseUrl) {
      // Only shape filters are deleted here; UploadCustomFilter later posts both shapes and their
      // thumbnails.
      var response = await httpConectionService.DeleteAsync(pjBaseUrl + "/filters/shapes/all", cancelToken);
      if (response.StatusCode != HttpStatusCode.NoContent) {
        throw new ProjectorUploadException(this, $@"UploadStatus: Failed ([DELETE]/filters/shapes/all{response.StatusCode})",
            UploadExceptionStatus.OtherUploadError);
      }
    }
    #endregion ▲ 再生停止処理用メソッド

    #region ▼ メディアのアップロードに関するclass/メソッド
    /// <summary>
    /// プロジェクター登録済みのメディア情報取得
    /// </summary>
    /// <param name="pjBaseUrl">プロジェクターの専用API叩き台URL</param>
    private async Task<PjMediaList> GetPjMediaInfo(string pjBaseUrl) {
      // The result supplies totalMediaCount, which decides whether DeleteMediaInfo runs, and
      // datas, which GetSameMediaIdList compares against the upload list.
      var response = await httpConectionService.GetAsync(pjBaseUrl + "/medias", cancelToken);
      if (response.StatusCode != HttpStatusCode.OK) {
        throw new ProjectorUploadException(this, $@"UploadStatus: Failed ([GET]/medias ->{response.StatusCode})",
            UploadExceptionStatus.OtherUploadError);
      }
      return JsonConvert.DeserializeObject<PjMediaList>(response.Content);
    }

    /// <summary>
    /// プロジェクターのメディア情報を削除
    /// </summary>
    /// <param name="pjBaseUrl">プロジェクターの専用API叩き台URL</param>
    /// <param name="pjMediaList">プロジェクター登録済のメディア情報リスト</param>
    /// <param name="sameMediaIdList">アップロード対象と同じmediaIdの情報リスト</param>
    /// <param name="projectType">PCプロジェクト動画タイプ</param>
    private async Task DeleteMediaInfo(string pjBaseUrl, List<PjMediaInfo> pjMediaList, List<int> sameMediaIdList, AcceptableMovieFormat projectType) {
      // プロジェクトがmp4単体
      if (projectType == AcceptableMovieFormat.MP4_only) {
        // アップロード対象と一致するものも含めて、全て削除する
        foreach (PjMediaInfo mediaInfo in pjMediaList) {
          // MP4_only projects delete every registered media, one DELETE per mediaId, so
          // UploadMedia re-sends each file.
          var response = await httpConectionService.DeleteAsync(pjBaseUrl + "/medias/" + mediaInfo.mediaId, cancelToken);
          if (response.StatusCode != HttpStatusCode.NoContent) {
            throw new ProjectorUploadException(this, $@"UploadStatus: Failed ([DELETE]/medias ->{response.StatusCode})",
                UploadExceptionStatus.OtherUploadError);
          }
        }
        // プロジェクトがmp4単体以外
      } else {
        // アップロード対象と一致しないものだけ消去する
        foreach (PjMediaInfo mediaInfo in pjMediaList) {
          // Other formats keep the matches from GetSameMediaIdList and delete the rest. Example:
          // registered ids 1, 2 and 3 with sameMediaIdList [2] delete 1 and 3.
          if (!sameMediaIdList.Contains(mediaInfo.mediaId)) {
            var response = await httpConectionService.DeleteAsync(pjBaseUrl + "/medias/" + mediaInfo.mediaId, cancelToken);
            if (response.StatusCode != HttpStatusCode.NoContent) {
              throw new ProjectorUploadException(this, $@"UploadStatus: Failed ([DELETE]/medias ->{response.StatusCode})",
                  UploadExceptionStatus.OtherUploadError);
            }
          }
        }
      }
    }

    /// <summary>
    /// プロジェクターへの送信メディアリストデータの作成
    /// </summary>
    /// <param name="_srcProjRootFolder">アップロード対象のプロジェクトフォルダのパス</param>
    /// <param name="projectType">プロジェクト動画タイプ</param>
    /// <param name="pjSupportMp4">プロジェクサポートMp4フラグ</param>
		/// <returns>プロジェクターへのアップロード用medialistデータ</returns>
    private List<PjMediaInfo> CreateUploadPjMediaList(string _srcProjRootFolder, AcceptableMovieFormat projectType, bool pjSupportMp4) {
      // Reads the media list XML from the project's projector folder; the upload list keeps that
      // order, and an empty XML list yields an empty upload list.
      MedialistXml srcMedialistXml = new MedialistXml(ProjectFolderManager.GetProjectorFolder(_srcProjRootFolder));
      List<MediaInfo> srcMediaInfoList = srcMedialistXml.Import();
      List<PjMediaInfo> uploadMediaList = new List<PjMediaInfo>();
      foreach (MediaInfo mediaInfo in srcMediaInfoList) {
        // pjMediaInfo を新たに作成
        PjMediaInfo pjMediaInfo = new PjMediaInfo();
        pjMediaInfo.SetPjMediaInfoData(mediaInfo, projectType, pjSupportMp4);
        uploadMediaList.Add(pjMediaInfo);
      }
      return uploadMediaList;
    }
    
    /// <summary>
    /// プロジェクターに送るmedialistの情報と、プロジェクターの登録済medialistの情報を比較し、
    /// 同じ動画が存在するMedia情報のMediaIDリストを作成する
    /// </summary>
    /// <param name="uploadPjMediaList">アップロード対象medialistデータ</param>
    /// <param name="pjMediaDataList">プロジェクター登録済medialistデータ</param>
		/// <returns>アップロード対象medialistデータとプロジェクター登録済medialistデータで同一のMediaIDリスト（List&lt;int&gt;）</returns>
    private List<int> GetSameMediaIdList(List<PjMediaInfo> uploadPjMediaList, List<PjMediaInfo> pjMediaDataList) {
      // Nested loop over registered and upload media, so the cost grows with the product of both
      // counts.
      List<int> sameMediaIdList = new List<int>();
      foreach (PjMediaInfo pjMedia in pjMediaDataList) {
        foreach (PjMediaInfo uploadMedia in uploadPjMediaList) {
          // 動画情報の比較
          string uploadFileName = Path.GetFileName(uploadMedia.filePath);
          string dataFileName = Path.GetFileName(pjMedia.filePath);
          // 動画情報が同じであれば、プロジェクター側の既存mediaIdをsameMediaIdListに入れる
          if (uploadFileName == dataFileName && uploadMedia.mediaId == pjMedia.mediaId) {
            // A match needs the same file name, ignoring folders, and the same mediaId. Example:
            // upload id 3 "movie/a.mp4" and projector id 3 "/data/a.mp4" add 3; projector id 4
            // with "a.mp4" does not.
            sameMediaIdList.Add(pjMedia.mediaId);
          }
        }
      }
      // An id can appear more than once when either list holds repeats; callers only use Contains,
      // so repeats do not change their outcome.
      return sameMediaIdList;
    }
    #endregion ▲ メディアのアップロードに関するclass/メソッド

    #region ▼ プロジェクター設定ファイルのアップロードに関するclass/メソッド
    /// <summary>
    /// 対象フォルダ配下のファイルサイズを取得
    /// </summary>
    /// <param name="checkDirectoryInfo">チェック対象DirectoryInfo</param>
    /// <returns>合計ファイルサイズ（Bytes）</returns>
    private long GetDirectorySize(DirectoryInfo checkDirectoryInfo) {
      // Recursive sum of file lengths under the folder and all subfolders; an empty tree gives 0.
      // UpdateProgressValue reaches 1000 only when the files reported to it add up to this sum.
      long size = 0;
      foreach (System.IO.FileInfo fi in checkDirectoryInfo.GetFiles()) {
        size += fi.Length;
      }
      foreach (DirectoryInfo di in checkDirectoryInfo.GetDirectories()) {
        size += GetDirectorySize(di);
      }
      return size;
    }

    /// <summary>
    /// プロジェクターへのConfig情報のアップロード
    /// </summary>
    /// <param name="pjBaseUrl">プロジェクターの専用API叩き台URL</param>
    /// <param name="srcProjRootFolder">アップロード対象のプロジェクトフォルダのパス</param>
    /// <param name="pjSupportMp4">プロジェクサポートMp4フラグ</param>
		/// <returns>アップロードConfig情報</returns>
    private async Task<ProjectInfo> UploadProjectInfo(string pjBaseUrl, string srcProjRootFolder, bool pjSupportMp4) {
      // The local project file is converted to the projector config format, which also takes mp4
      // support into account, and sent as JSON with PUT.
      var srcAutoStart = new AutoStartSfc(srcProjRootFolder);
      var projectInfo = srcAutoStart.Import();
      var pjProjectConfig = new PjProjectConfig();
      pjProjectConfig.SetUploadProjectConfigInfo(projectInfo, pjSupportMp4);
      var jsonString = JsonConvert.SerializeObject(pjProjectConfig);
      var response = await httpConectionService.PutAsync(pjBaseUrl + "/config", jsonString, cancelToken);
      if (response.StatusCode != HttpStatusCode.OK) {
        throw new ProjectorUploadException(this, $@"UploadStatus: Failed ([PUT]/config ->{response.StatusCode})",
            UploadExceptionStatus.OtherUploadError);
      }
      // Progress counts the size of the local project file found through GetFullPathName(-1).
      UpdateProgressValue(srcAutoStart.GetFullPathName(-1));
      // The returned ProjectInfo supplies the resolution that UploadPlaylist needs.
      return projectInfo;
    }

    /// <summary>
    /// プロジェクターへのGroup情報のアップロード
    /// </summary>
    /// <param name="pjBaseUrl">プロジェクターの専用API叩き台URL</param>
    /// <param name="srcProjRootFolder">アップロード対象のプロジェクトフォルダのパス</param>
    private async Task UploadGroupInfo(string pjBaseUrl, string srcProjRootFolder) {
      var groupXml = new GroupXml(ProjectFolderManager.GetProjectorFolder(srcProjRootFolder));
      var groupXmlFilePath = groupXml.GetFullPathName(-1);
      var filename = Path.GetFileName(groupXmlFilePath);
      // The file's bytes are posted with its name as an escaped query parameter, so a space in the
      // name is sent as %20.
      var response = await httpConectionService.PostBinaryAsync(pjBaseUrl + $@"/config/group?filename={Uri.EscapeDataString(filename)}", groupXmlFilePath, cancelToken);
      if (response.StatusCode != HttpStatusCode.OK) {
        throw new ProjectorUploadException(this, $@"UploadStatus: Failed ([POST]/config/group?filename= ->{response.StatusCode})",
            UploadExceptionStatus.OtherUploadError);
      }
      App.RunGC();
      UpdateProgressValue(groupXmlFilePath);
    }

    /// <summary>
    /// プロジェクターへのFilter情報のアップロード
    /// </summary>
    /// <param name="pjBaseUrl">プロジェクターの専用API叩き台URL</param>
    /// <param name="srcProjRootFolder">アップロード対象のプロジェクトフォルダのパス</param>
    private async Task UploadCustomFilter(string pjBaseUrl, string srcProjRootFolder) {
      List<String> filterDataPathList = new List<string>();
      List<string> thumbnailDataPathList = new List<string>();
      string srcFolder = ProjectFolderManager.GetProjectorFolder(srcProjRootFolder);
      // The helper fills both lists from the projector folder; every shape file is posted before
      // any thumbnail.
      FilterUserShapeData.CreateUploadCustomFilterPathList(filterDataPathList, thumbnailDataPathList, srcFolder);
      foreach (string filterDataPath in filterDataPathList) {
        var filename = Path.GetFileName(filterDataPath);
        var response =
          await httpConectionService.PostBinaryAsync(pjBaseUrl + $@"/filters/shapes?filename={Uri.EscapeDataString(filename)}", filterDataPath, cancelToken);
        if (response.StatusCode != HttpStatusCode.OK) {
          throw new ProjectorUploadException(this, $@"UploadStatus: Failed ([POST]/filters/shapes?filename= ->{response.StatusCode})",
              UploadExceptionStatus.OtherUploadError);
        }
        App.RunGC();
        //　既にキャンセル指示が上がっている場合は、処理を継続しない
        if (isCancelUpload) {
          // Cancellation is checked after each post but before progress is counted, so the last
          // file sent is not added to UploadedSize.
          return;
        }
        UpdateProgressValue(filterDataPath);
      }
      foreach (string thumbnailDataPath in thumbnailDataPathList) {
        var filename = Path.GetFileName(thumbnailDataPath);
        var response = await httpConectionService.PostBinaryAsync(pjBaseUrl + $@"/filters/shapes/thumbnail?filename={Uri.EscapeDataString(filename)}", thumbnailDataPath, cancelToken);
        if (response.StatusCode != HttpStatusCode.OK) {
          throw new ProjectorUploadException(this, $@"UploadStatus: Failed ([POST]/filters/shapes/thumbnail?filename= ->{response.StatusCode})",
              UploadExceptionStatus.OtherUploadError);
        }
        App.RunGC();
        //　既にキャンセル指示が上がっている場合は、処理を継続しない
        if (isCancelUpload) {
          return;
        }
        UpdateProgressValue(thumbnailDataPath);
      }
    }

    /// <summary>
    /// プロジェクターへのMedia情報のアップロード
    /// </summary>
    /// <param name="pjBaseUrl">プロジェクターの専用API叩き台URL</param>
    /// <param name="srcProjRootFolder">アップロード対象のプロジェクトフォルダのパス</param>
    /// <param name="uploadPjMediaList">アップロード対象動画リスト</param>
    /// <param name="sameMediaIdList">アップロード対象動画と同じ動画があるMediaIdリスト</param>
    /// <param name="projectType">プロジェクト動画タイプ</param>
    private async Task UploadMedia(
        string pjBaseUrl, string srcProjRootFolder, List<PjMediaInfo> uploadPjMediaList, List<int> sameMediaIdList, AcceptableMovieFormat projectType
      ) {
      // Loop order follows the media list XML; each entry is either counted as already present or
      // sent together with its thumbnail.
      foreach (PjMediaInfo uploadPjMedia in uploadPjMediaList) {
        //プロジェクターフォルダのパスを取得
        string srcProjectorFolder = ProjectFolderManager.GetProjectorFolder(srcProjRootFolder);
        // もし、プロジェクトフォルダがmp4単体以外のプロジェクトで、かつ、アップロード対象動画がプロジェクター登録済情報としてあれば、転送しない
        if ((projectType != AcceptableMovieFormat.MP4_only) && (sameMediaIdList.Contains(uploadPjMedia.mediaId))) {
          // Skipped media still add their file size to progress so the bar advances; the thumbnail
          // size is not added in this branch.
          UpdateProgressValue(Path.Combine(srcProjectorFolder, uploadPjMedia.filePath));
          // そうでなければ、無条件に転送する
        } else {
          string postFileName = "filename=" + Uri.EscapeDataString(Path.GetFileName(uploadPjMedia.filePath));
          string postId = @"&id=" + uploadPjMedia.mediaId;
          string postOrgName = "&orgname=" + Uri.EscapeDataString(uploadPjMedia.originalName);
          string thumbnailField = "&thumbnail=off";
          // Example for mediaId 3, file "media/a.mp4" and original name "My Clip": the path ends
          // "/medias?filename=a.mp4&orgname=My%20Clip&thumbnail=off&id=3".
          var response = await httpConectionService.PostBinaryAsync(pjBaseUrl + "/medias?" + postFileName + postOrgName + thumbnailField + postId, Path.Combine(srcProjectorFolder, uploadPjMedia.filePath), cancelToken);
          if (response.StatusCode != HttpStatusCode.OK) {
            throw new ProjectorUploadException(this, $@"UploadStatus: Failed ([POST]/medias ->{response.StatusCode})",
                UploadExceptionStatus.OtherUploadError);
          }
          App.RunGC();
          //　既にキャンセル指示が上がっている場合は、処理を継続しない
          if (isCancelUpload) {
            return;
          }
          UpdateProgressValue(Path.Combine(srcProjectorFolder, uploadPjMedia.filePath));

          // サムネイルがない項目
          if (thumbnailField == "&thumbnail=off") {
            // thumbnailField is always "&thumbnail=off" as assigned above, so every media that is
            // sent also gets its thumbnail posted separately with the play time.
            postFileName = "filename=" + Uri.EscapeDataString(Path.GetFileName(uploadPjMedia.thumbnailPath));
            postId = @"&id=" + uploadPjMedia.mediaId;
            string postPlayTime = @"&playtime=" + uploadPjMedia.playTime;
            response = await httpConectionService.PostBinaryAsync(pjBaseUrl + "/medias/thumbnail?" + postFileName + postId + postPlayTime, Path.Combine(srcProjectorFolder, uploadPjMedia.thumbnailPath), cancelToken);
            if (response.StatusCode != HttpStatusCode.OK) {
              throw new ProjectorUploadException(this, $@"UploadStatus: Failed ([POST]/medias/thumbnail ->{response.StatusCode})",
                  UploadExceptionStatus.OtherUploadError);
            }
            App.RunGC();
          }
          //　既にキャンセル指示が上がっている場合は、処理を継続しない
          if (isCancelUpload) {
            return;
          }
          UpdateProgressValue(Path.Combine(srcProjectorFolder, uploadPjMedia.thumbnailPath));
        }
      }
    }

    /// <summary>
    /// プロジェクターへのPlaylist情報のアップロード
    /// </summary>
    /// <param name="pjBaseUrl">プロジェクターの専用API叩き台URL</param>
    /// <param name="srcProjRootFolder">アップロード対象のプロジェクトフォルダのパス</param>
    /// <param name="resolution">プロジェクター解像度</param>
    private async Task UploadPlaylist(string pjBaseUrl, string srcProjRootFolder, ProjectorResolution resolution) {
      // プロジェクターのフォルダを取得
      string projectorFolder = ProjectFolderManager.GetProjectorFolder(srcProjRootFolder);
      // Registered media are loaded so each playlist can recompute its total time before
      // conversion.
      MedialistXml medialistXml = new MedialistXml(projectorFolder);
      List<RegisteredMedia> srcMediaList = new List<RegisteredMedia>();
      srcMediaList.AddRange(medialistXml.Import().Select(x => new RegisteredMedia(x)).ToList());

      PlaylistXmlManager playlistXmlManager = new PlaylistXmlManager(projectorFolder);
      var playlistInfoList = playlistXmlManager.Import(resolution);
      // Each filter takes its playlist's id, so the filter id always equals the id of the playlist
      // it belongs to.
      playlistInfoList.ForEach(x => {
        x.UpdateTotalTime(srcMediaList);
        x.Filter.FilterID = x.PlaylistID;
      });
      foreach (PlaylistInfo playlistInfo in playlistInfoList) {
        // PC側情報をProjector側情報に変換
        var pjPlaylistInfo = new PjPlaylistInfo();
        pjPlaylistInfo.SetUploadPlaylistInfo(playlistInfo);
        // PC側情報をProjector側情報に変換
        PjFilterInfo pjFilterInfo = new PjFilterInfo();
        pjFilterInfo.SetUploadFilterInfo(playlistInfo, resolution);
        // プレイリスト、フィルター情報の結合
        PjPlaylistData pjPlaylistData = new PjPlaylistData();
        pjPlaylistData.SetUploadPlaylistData(pjPlaylistInfo, pjFilterInfo);
        // Nullが入っているプロパティはJSON化されないよう指定
        var jsonSerializerSetting = new JsonSerializerSettings {
          NullValueHandling = NullValueHandling.Ignore
        };
        // Null properties are left out of the JSON, so absent parts of the combined playlist and
        // filter data are omitted rather than sent as null.
        var jsonString = JsonConvert.SerializeObject(pjPlaylistData, jsonSerializerSetting);
        // Each playlist is posted to its own id path; this method does not update progress.
        var response = await httpConectionService.PostJsonAsync(pjBaseUrl + $@"/playlists/{playlistInfo.PlaylistID}", jsonString, cancelToken);
        if (response.StatusCode != HttpStatusCode.OK) {
          throw new ProjectorUploadException(this, $@"UploadStatus: Failed ([POST]/playlists ->{response.StatusCode})",
              UploadExceptionStatus.OtherUploadError);
        }
        //　既にキャンセル指示が上がっている場合は、処理を継続しない
        if (isCancelUpload) {
          return;
        }
      }
    }

    /// <summary>
    /// プロジェクターへのRemocon情報のアップロード
    /// </summary>
    /// <param name="pjBaseUrl">プロジェクターの専用API叩き台URL</param>
    /// <param name="srcProjRootFolder">アップロード対象のプロジェクトフォルダのパス</param>
    private async Task UploadRemoconSetting(string pjBaseUrl, string srcProjRootFolder) {
      string projectorFolder = ProjectFolderManager.GetProjectorFolder(srcProjRootFolder);
      RemoconXml srcRemoconXml = new RemoconXml(projectorFolder);
      // Keys are playlist ids sent in the body, and values form the last path segment. Example:
      // entry 5 → 2 sends PUT /remocon/2 with playlistId 5.
      Dictionary<int, int> playlistRemoconDic = srcRemoconXml.Import();
      // Remocon設定分ループ
      foreach (var data in playlistRemoconDic) {
        var jsonString = JsonConvert.SerializeObject(new PjPlaylistInfo {
          playlistId = data.Key
        });
        var response = await httpConectionService.PutAsync(pjBaseUrl + "/remocon/" + data.Value, jsonString, cancelToken);
        if (response.StatusCode != HttpStatusCode.OK) {
          throw new ProjectorUploadException(this, $@"UploadStatus: Failed ([PUT]/remocon ->{response.StatusCode})",
              UploadExceptionStatus.OtherUploadError);
        }
        //　既にキャンセル指示が上がっている場合は、処理を継続しない
        if (isCancelUpload) {
          return;
        }
      }
      // Progress counts the remocon XML file once, after all entries are sent; an empty dictionary
      // sends nothing but still counts the file.
      UpdateProgressValue(srcRemoconXml.GetFullPathName(-1));
    }

    /// <summary>
    /// プロジェクターへのTimetable情報のアップロード
    /// </summary>
    /// <param name="pjBaseUrl">プロジェクターの専用API叩き台URL</param>
    /// <param name="srcProjRootFolder">アップロード対象のプロジェクトフォルダのパス</param>
    private async Task UploadTimetable(
        string pjBaseUrl, string srcProjRootFolder
      ) {
      var srcProjectorFolder = ProjectFolderManager.GetProjectorFolder(srcProjRootFolder);
      var calendarListXml = new CalendarListsXml(srcProjectorFolder);
      // 月別イベントファイルをアップロード
      var yearMonthList = calendarListXml.Import();
      // All monthly event files are posted first, then the calendar list, then the
      // playlist-used-in-timetable file, each to /timetable and told apart only by filename.
      foreach (var yearMonth in yearMonthList) {
        MonthEventXml monthEventXml = new MonthEventXml(srcProjectorFolder, yearMonth);
        var uploadEventFilePath = monthEventXml.GetFullPathName(-1);
        var response = await httpConectionService.PostBinaryAsync(pjBaseUrl + $@"/timetable?filename={Uri.EscapeDataString(Path.GetFileName(uploadEventFilePath))}", uploadEventFilePath, cancelToken);
        if (response.StatusCode != HttpStatusCode.OK) {
          throw new ProjectorUploadException(this, $@"UploadStatus: Failed ([POST]/timetable?filename= ->{response.StatusCode})",
              UploadExceptionStatus.OtherUploadError);
        }
        App.RunGC();
        //　既にキャンセル指示が上がっている場合は、処理を継続しない
        if (isCancelUpload) {
          return;
        }

        UpdateProgressValue(uploadEventFilePath);
      }
      // calendarlist.xml をアップロード
      var calendarlistXmlFilePath = calendarListXml.GetFullPathName(-1);
      var postResponse = await httpConectionService.PostBinaryAsync(
        pjBaseUrl + $@"/timetable?filename={Uri.EscapeDataString(Path.GetFileName(calendarlistXmlFilePath))}", 
        calendarlistXmlFilePath, cancelToken
      );
      if (postResponse.StatusCode != HttpStatusCode.OK) {
        throw new ProjectorUploadException(this, $@"UploadStatus: Failed ([POST]/timetable?filename= ->{postResponse.StatusCode})",
            UploadExceptionStatus.OtherUploadError);
      }
      App.RunGC();
      //　既にキャンセル指示が上がっている場合は、処理を継続しない
      if (isCancelUpload) {
        return;
      }

      UpdateProgressValue(calendarlistXmlFilePath);
      var playlistUsedInTimetableXmlPath = new PlaylistUsedInTimetableXml(srcProjectorFolder).GetFullPathName(-1);
      var playlistUsedInTimetableXmlPathResponse = await httpConectionService.PostBinaryAsync(
        pjBaseUrl + $@"/timetable?filename={Uri.EscapeDataString(Path.GetFileName(playlistUsedInTimetableXmlPath))}", 
        playlistUsedInTimetableXmlPath, cancelToken
      );
      if (playlistUsedInTimetableXmlPathResponse.StatusCode != HttpStatusCode.OK) {
        throw new ProjectorUploadException(this, $@"UploadStatus: Failed ([POST]/timetable?filename= ->{playlistUsedInTimetableXmlPathResponse.StatusCode})",
            UploadExceptionStatus.OtherUploadError);
      }
      App.RunGC();
      //　既にキャンセル指示が上がっている場合は、処理を継続しない
      if (isCancelUpload) {
        return;
      }

      UpdateProgressValue(playlistUsedInTimetableXmlPath);
    }

    /// <summary>
    /// プロジェクターのプレイリストをリロード
    /// </summary>
    /// <param name="pjBaseUrl">プロジェクターの専用API叩き台URL</param>
    private async Task ReloadProject(string pjBaseUrl) {
      // Final step of ExecuteUpload, sent after all data is uploaded; a non-200 reply throws like
      // the other steps.
      var jsonString = JsonConvert.SerializeObject(new ProjectReload {
        reload = true
      });
      var response = await httpConectionService.PutAsync(pjBaseUrl + "/config/reload", jsonString, cancelToken);
      if (response.StatusCode != HttpStatusCode.OK) {
        throw new ProjectorUploadException(this, $@"UploadStatus: Failed ([PUT]/config/reload ->{response.StatusCode})",
            UploadExceptionStatus.OtherUploadError);
      }
    }

    /// <summary>
    /// プロジェクターへのTimeTable設定
    /// </summary>
    /// <param name="pjBaseUrl">プロジェクターの専用API叩き台URL</param>
    /// <param name="timetableEnable">タイムテーブル使用：使用->使用/未使用->未使用</param>
    private async Task UploadTimeTableSetting(string pjBaseUrl, bool timetableEnable) {
      // Same PUT as DisablePjTimeTable but with the given flag, so true enables the timetable and
      // false disables it.
      var jsonString = JsonConvert.SerializeObject(new PjTimetableStatus {
        enabled = timetableEnable
      });
      var response = await httpConectionService.PutAsync(pjBaseUrl + "/timetable", jsonString, cancelToken);
      if (response.StatusCode != HttpStatusCode.OK) {
        throw new ProjectorUploadException(this, $@"UploadStatus: Failed ([PUT]/timetable ->{response.StatusCode})",
            UploadExceptionStatus.OtherUploadError);
      }
    }
    #endregion ▲ プロジェクター設定ファイルのアップロードに関するclass/メソッド

    /// <summary>
    /// プログレスバーのステータス値の更新
    /// </summary>
    /// <param name="uploadFilePath">アップロードしたファイルのパス</param>
    private void UpdateProgressValue(string uploadFilePath) {
      //転送したファイルのファイルサイズを取得する
      System.IO.FileInfo fi = new System.IO.FileInfo(uploadFilePath);
      // Adds the local file's current size, then maps the fraction onto 60 to 1000. Example:
      // TotalUploadSize 1,000,000 and UploadedSize 250,000 give 0.25; 0.25 × 940 = 235, plus 60
      // makes 295.
      UploadedSize += fi.Length;
      double loadingRatio = (double)UploadedSize / (double)TotalUploadSize;
      // The cast truncates toward zero; TotalUploadSize must already be set by
      // CheckUploadAvailability because it is the divisor.
      ProgressPermille = (int)(loadingRatio * 940) + 60;
    }

    #region ▼ プロジェクター検索系メソッド
    /// <summary>
    /// Receives one NetworkProjectorInfo for each projector that CallbackSearchInfo converts.
    /// </summary>
    public delegate void PjSearchInfoEventHandler(NetworkProjectorInfo foundPjInfo);

    public event PjSearchInfoEventHandler PjSearchInfoEvent;

    /// <summary>
    /// Receives the search result that CallbackSearchEnd casts from int to the service's result
    /// enum.
    /// </summary>
    public delegate void PjSearchEndEventHandler(CEconSearchMgr._e_EconSearchRet searchRet);

    public event PjSearchEndEventHandler PjSearchEndEvent;

    /// <summary>
    /// running is set when a search starts; CallbackSearchEnd sets cancel or finished depending on
    /// isCancelSearch.
    /// </summary>
    public enum SearchProjectorState {
      running,
      cancel,
      finished
    }
    public void PjSearchInitialize() {
      // Creates and initializes a new search manager, then registers CallbackSearchEnd and
      // CallbackSearchInfo along with the application dispatcher; pair it with
      // PjSearchUnInitialize.
      econSearchService = new CEconSearchMgr();
      // econSearchServiceの初期化
      econSearchService.Initialize();
      // 伝搬用デリゲートのインスタンスを作成
      DelegateOnSearchEnd delegateOnSearchEnd =
          new DelegateOnSearchEnd(CallbackSearchEnd);
      DelegateOnPjInfo delegateOnPjInfo =
          new DelegateOnPjInfo(CallbackSearchInfo);
      // econSearchServiceにイベントハンドラを設定
      econSearchService.SetSearchEventListener(
          delegateOnSearchEnd, delegateOnPjInfo, App.Current.Dispatcher);
    }

    /// <summary>
    /// Unregisters the callbacks first and then uninitializes the manager; requires
    /// PjSearchInitialize to have run.
    /// </summary>
    public void PjSearchUnInitialize() {
      // econSearchServiceのイベントハンドラを解除
      econSearchService.ClearSearchEventListener();
      // econSearchServiceのUnInitialize
      econSearchService.UnInitialize();
    }
    /// <summary>
    /// プロジェクター検索終了時に呼ばれるコールバック
    /// </summary>
    /// <param name="_result">検索結果</param>
    public void CallbackSearchEnd(int _result) {
      // キャンセル指示が上がっているならキャンセル終了
      if (isCancelSearch) {
        // A stop requested through StopPjSearch ends here: the flag is cleared so the next search
        // starts clean, and PjSearchEndEvent is not raised.
        SearchState = SearchProjectorState.cancel;
        isCancelSearch = false;
        return;
      }
      // プロジェクター検索終了を伝搬イベントにて通知する
      SearchState = SearchProjectorState.finished;
      // Subscribers get the raw int from the service cast to _e_EconSearchRet.
      PjSearchEndEvent?.Invoke((CEconSearchMgr._e_EconSearchRet)_result);
    }

    public void CallbackSearchInfo(PjInfo _foundPjInfo) {
      // Name and address go to the constructor; the signage flags and panel size are copied
      // afterwards.
      NetworkProjectorInfo foundPjInfo =
          new NetworkProjectorInfo(_foundPjInfo.name, _foundPjInfo.ipaddress);
      // 追加情報設定
      foundPjInfo.IsSignageModeOn = _foundPjInfo.isSignageModeOn;
      foundPjInfo.IsSignageSupported = _foundPjInfo.isSignageSupported;
      foundPjInfo.PanelWidth = _foundPjInfo.PanelWidth;
      foundPjInfo.PanelHeight = _foundPjInfo.PanelHeight;
      // 検索したプロジェクター情報を呼び出し元に返す
      PjSearchInfoEvent?.Invoke(foundPjInfo);
    }

    public void StartAutoSearch() {
      // State is set to running before the call and is left unchanged when the start fails.
      SearchState = SearchProjectorState.running;
      int result = econSearchService.StartAutoSearchPj();

      // A missing network interface gets a warning box, and any other non-success result gets an
      // error box, both using resource keys passed to App.
      if (result == (int)CEconSearchMgr._e_EconSearchRet._e_EconSearchRetErrorNotNicFound) {
        App.ShowWarningBox("SEARCH_NETWORK_PROJECTOR_DIALOG_SEARCH_ERROR_MESSAGE",
                          "SEARCH_PROJECTOR_ERROR_DIALOG_CAPTION", "");
      } else if (result != (int)CEconSearchMgr._e_EconSearchRet
                                  ._e_EconSearchRetSuccess) {
        App.ShowErrorBox("SEARCH_NETWORK_PROJECTOR_ERROR_MESSAGE",
                        "SEARCH_PROJECTOR_ERROR_DIALOG_CAPTION", "");
      }
    }

    public void StartPjManualSearch(string _ipAddress) {
      SearchState = SearchProjectorState.running;
      // Result handling matches StartAutoSearch but for one given IP address; both early returns
      // end the method the same way as falling through.
      int result = econSearchService.StartManualSearchPj(_ipAddress);

      if (result == (int)CEconSearchMgr._e_EconSearchRet._e_EconSearchRetErrorNotNicFound) {
        App.ShowWarningBox(
            "SEARCH_NETWORK_PROJECTOR_DIALOG_SEARCH_ERROR_MESSAGE",
            "SEARCH_PROJECTOR_ERROR_DIALOG_CAPTION", "");
        return;
      } else if (result !=
                 (int)CEconSearchMgr._e_EconSearchRet._e_EconSearchRetSuccess) {
        App.ShowErrorBox("SEARCH_NETWORK_PROJECTOR_ERROR_MESSAGE",
                        "SEARCH_PROJECTOR_ERROR_DIALOG_CAPTION", "");
        return;
      }
    }

    /// <summary>
    /// The flag is set before stopping, so when CallbackSearchEnd runs it records cancel instead of
    /// raising PjSearchEndEvent.
    /// </summary>
    public void StopPjSearch() {
      // キャンセルフラグをオンにする
      isCancelSearch = true;
      // プロジェクターの検索をストップする
      econSearchService.StopSearchPj();
    }
    #endregion ▲ プロジェクター検索系メソッド
  }
}
