  /*
   * Holds one payment record shaped for XmlSerializer: each scalar field maps to an XML attribute,
   * and the nested ESign object maps to an ESIGN child element. Every string field starts as an
   * empty string. The Error_Id, Error_Message, PaymentType and CardName setters also turn null
   * into an empty string, while ModuleName and AuthorizationId store whatever value they are
   * given, null included.
   */
  using System;

  namespace Fendevan.Common.EventTicket
  {
    /// <summary>
    /// Description résumée de Payment.
    /// </summary>
    public class Payment
    {
      private string mError_Id = string.Empty;
      private string mError_Message = string.Empty;
      private decimal mAmount = 0;
      private string mPaymentType = string.Empty;
      /// <summary>
      /// Null until assigned; XmlSerializer leaves out the ESIGN element while this is null.
      /// </summary>
      private ESign mESign = null;
      private string mModuleName = string.Empty;
      private string mAuthorizationId = string.Empty;
      /// <summary>
      /// Not initialised, so it reads as DateTime.MinValue until TimeStamp is set.
      /// </summary>
      private System.DateTime mTimeStamp;
      private string mCardName = string.Empty;

      /*Payment*/
      [System.Xml.Serialization.XmlAttribute("Error_Id")]
      public string Error_Id
      {
        get
        {
          return this.mError_Id;
        }
        set
        {
          // A null value becomes an empty string, so the getter never returns null and callers can
          // use string members on it without a null check.
          if(value!=null)
          {
            this.mError_Id = value;
          }
          else
          {
            this.mError_Id = string.Empty;
          }
        }
      }

      [System.Xml.Serialization.XmlAttribute("Error_Message")]
      public string Error_Message
      {
        get
        {
          return this.mError_Message;
        }
        set
        {
          if(value!=null)
          {
            this.mError_Message = value;
          }
          else
          {
            this.mError_Message = string.Empty;
          }
        }
      }

      [System.Xml.Serialization.XmlAttribute("Amount")]
      public decimal Amount
      {
        get
        {
          return this.mAmount;
        }
        set
        {
          this.mAmount = value;
        }
      }

      [System.Xml.Serialization.XmlAttribute("PaymentType")]
      public string PaymentType
      {
        get
        {
          return this.mPaymentType;
        }
        set
        {
          if(value!=null)
          {
            this.mPaymentType = value;
          }
          else
          {
            this.mPaymentType = string.Empty;
          }
        }
      }

      [System.Xml.Serialization.XmlElement("ESIGN", typeof(ESign))]
      public ESign ESign
      {
        get
        {
          return this.mESign;
        }
        set
        {
          this.mESign = value;
        }
      }

      [System.Xml.Serialization.XmlAttribute("Module_Name")]
      public string ModuleName
      {
        get
        {
          return this.mModuleName;
        }
        set
        {
          // No null check here, unlike Error_Id, so assigning null makes the getter return null.
          this.mModuleName = value;
        }
      }

      [System.Xml.Serialization.XmlAttribute("Authorization_Id")]
      public string AuthorizationId
      {
        get
        {
          return this.mAuthorizationId;
        }
        set
        {
          // Stores null as given, so this value can be null even though the field starts as an
          // empty string.
          this.mAuthorizationId = value;
        }
      }

      [System.Xml.Serialization.XmlAttribute("Time_Stamp")]
      public System.DateTime TimeStamp
      {
        get
        {
          return this.mTimeStamp;
        }
        set
        {
          this.mTimeStamp = value;
        }
      }

      [System.Xml.Serialization.XmlAttribute("Card_Name")]
      public string CardName
      {
        get
        {
          return this.mCardName;
        }
        set
        {
          if(value!=null)
          {
            this.mCardName = value;
          }
          else
          {
            this.mCardName = string.Empty;
          }
        }
      }
      /*Payment*/
    }
  }
