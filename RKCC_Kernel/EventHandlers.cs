using System ;

namespace Fendevan.RKCC.Kernel
{
	/// <summary>
	/// Only this delegate passes a sender; all the others receive their event arguments alone.
	/// </summary>
	public delegate void AsyncDataReadyEvent( object sender, EventArgsDataReady e ) ;

	/// <summary>
	/// Receives plain EventArgs, which carries no data.
	/// </summary>
	public delegate void DisableCancel( EventArgs e ) ;	
	public delegate void MessageOmronEvent( EventArgsMessageOmron e ) ;

	/// <summary>
	/// The arguments tell which image to show: Insert, Process or Eject.
	/// </summary>
	public delegate void ImageOmronEvent( ImageEventArgs e ) ;
	/// <summary>
	/// Used to notifie when card is write in the encoder.
	/// </summary>
	public delegate void CardWriteEnd( EventArgsDataReady e ) ;
	/// <summary>
	/// Used to notifie when card is read in the encoder.
	/// </summary>
	public delegate void CardReadEnd( EventArgsDataReady e ) ;
	/// <summary>
	/// Used to notifie when card is duplicate in the encoder.
	/// </summary>
	public delegate void CardDuplicateEnd( EventArgsDataReady e ) ;
	/// <summary>
	/// Used to notifie when card is leave the encoder.
	/// </summary>
	public delegate void CardIsOut( EventArgsDataReady e ) ;
	/// <summary>
	/// Used to notifie when the encoder get current version.
	/// </summary>
	public delegate void GetVersionEnd( EventArgsDataReady e ) ;
	/// <summary>
	/// Used to notifie when the encoder get current options.
	/// </summary>
	public delegate void GetOptionsEnd( EventArgsDataReady e ) ;
	/// <summary>
	/// Used to notifie when the encoder refresh number of cards available.
	/// </summary>
	public delegate void UpdateNumberKeysEnd( EventArgsDataReady e ) ;
	/// <summary>
	/// Used to notifie when the encoder write a key.
	/// </summary>
	public delegate void EncoderVersionEnd( EventArgsDataReady e ) ;
}
