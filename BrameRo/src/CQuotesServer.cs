/*
 * Runs a line-based text protocol over TCP to a quotes server, from login through instrument
 * listing and last values to live ticks and short tick histories for the charts. Every incoming
 * chunk reaches ReceiveCallback, which dispatches on m_nState. Each request method sets m_nState
 * to the step that expects the reply before calling SendString, and each handler moves the state
 * on and often sends the next command. Requests made while streaming usually send STOP and wait in
 * a GET_* state for its OK, then StartQuotesStream resumes with STAR. Form updates are marshalled
 * to the main form with Invoke, and socket failures lead to Reconnect, which resets the state and
 * calls Start again.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Globalization;

namespace BrameRo
{
	//---
	public class CQuotesServer : CServer
	{	
		//---
		enum SERVER_STATE
		{
			/// <summary>
			/// CONNECT waits for the server greeting. GET_LAST, GET_HISN and GET_HIST wait for the
			/// OK of a STOP, and GET_ELST for the OK of REQU, before the matching request goes out.
			/// LAST, ELST, HIST and HISN then wait for that request's data lines.
			/// </summary>
			CONNECT,
			NOT_CONNECTED,
			CONNECTED,
			USER_NOT_LOGINED,
			USER_LOGINED,
			SET_OPT_OK,
			SET_OPT_BAD,
			READY,
			QUOTES_STREAM,
			STOP_QUOTES_STREAM,
			SUBSCRIBE_INSTRUMENTS,
			LAST,
			QUIT,
			GET_LAST,
			ELST,
			GET_ELST,
			HIST,
			GET_HIST,
			HISN,
			GET_HISN
		}		

		//---
		SERVER_STATE	m_nState;			//состояние сервера
		/// <summary>
		/// Holds the greeting text that follows its first three characters, i.e. what comes after
		/// "OK ".
		/// </summary>
		string m_sServerIdentificationString; //идентификатор сервера
		/// <summary>
		/// Set when STAR is sent; cleared by the OK of STOP, by the HISN handler and by Reconnect.
		/// StartQuotesStream checks it so STAR is not repeated.
		/// </summary>
		bool	m_bIsStarted;				//сервер запущен
		/// <summary>
		/// Static, so every instance shares one ticker. It is created once the options are accepted
		/// and disposed by Stop, by Reconnect and in the QUIT step.
		/// </summary>
		static System.Threading.Timer m_oKeepAliveTicker = null;			//тикер, который запускает таймер переподключения
		
		//---
		public string m_sReceiveBuffer;					//последние принятые данные из сокета
		/// <summary>
		/// Points to the instrument updated most recently by a tick line or an ELST line.
		/// </summary>
		public CQuotesInstrument m_oLastChangedInstrument;	//последний изменившийся инструмент
		/// <summary>
		/// Built by GetLastTick from a name and a field letter; the GET_HISN step builds its
		/// request from it and the HIST step reads its name for the next field.
		/// </summary>
		public CQuotesInstrument mRequestedInstrument;
		/// <summary>
		/// The tick parsed last from a HISN reply; its time is the end of the window that the
		/// GET_HIST step requests.
		/// </summary>
		public CTickHistory mTickHistory;
		/// <summary>
		/// Both events start unsignalled; ResetTickEvent replaces this one with a new unsignalled
		/// instance.
		/// </summary>
		public ManualResetEvent mTickHistoryEvent;
		public ManualResetEvent mLastHistoryEvent;
		/// <summary>
		/// The en-US culture, so ParseTickHistory reads a period as the decimal separator whatever
		/// the machine's locale is.
		/// </summary>
		CultureInfo mCulture;
		/// <summary>
		/// Queue of field letters whose history is still to be fetched; the HIST step takes the
		/// first one after each finished field.
		/// </summary>
		public List<string> arTickGraphField;
		/// <summary>
		/// Width in minutes of the requested tick history and of the trimming done on live ticks
		/// for the tick graph.
		/// </summary>
		public int miTickHistorySize;

		// инструменты
		public List<string> m_arSubscribedInstruments = new List<string>();

		//--- делегаты описаны для оконных задач
		delegate void CloseMainFormDelegate();
		/// <summary>
		/// Parameterless delegate types that wrap main-form methods so the socket thread can hand
		/// them to Invoke.
		/// </summary>
		delegate void HistoryTickReceivedDelegate();
		delegate void TickReceivedDelegate();
		delegate void UpdateFormDelegate();
		delegate void UpdatePositionsDelegate();
		delegate void UpdateSubscribedInstrumentDelegate();

		//---
		public void HistoryTickReceived()
		{
			// Runs UpdateTickGraphic on the form's thread. Nothing happens when the form is gone
			// or when the call already comes from the form's thread, because InvokeRequired is
			// then false. Errors are reported instead of reaching the receive callback.
			try
			{
				if((Program.m_oMainForm!=null)&&(Program.m_oMainForm.InvokeRequired))
				{
					Program.m_oMainForm.Invoke(new HistoryTickReceivedDelegate (Program.m_oMainForm.UpdateTickGraphic));
				}
			}
			catch(Exception e)
			{
				Program.ExceptionMessage(e);
			}
		}
		/// <summary>
		/// Same as HistoryTickReceived, but it also needs the chart object to exist and forwards to
		/// its TickReceived.
		/// </summary>
		public void TickReceived()
		{
			try
			{
				if((Program.m_oMainForm!=null)&&(Program.m_oMainForm.InvokeRequired)&&(Program.m_oMainForm.m_oGraphic!=null))
				{
					Program.m_oMainForm.Invoke(new TickReceivedDelegate (Program.m_oMainForm.m_oGraphic.TickReceived));
				}
			}
			catch(Exception e)
			{
				Program.ExceptionMessage(e);
			}
		}
		//---
		public CQuotesServer()
		{
			// Starting in CONNECT makes ReceiveCallback read the first chunk as the server
			// greeting.
			m_nState = SERVER_STATE.CONNECT;
			m_bIsStarted = false;
			mTickHistory = null;
			mTickHistoryEvent = new ManualResetEvent(false);
			mLastHistoryEvent = new ManualResetEvent(false);
			arTickGraphField = new List<string>();
			mCulture = new CultureInfo("en-US", true);
			// Three minutes by default: HIST asks for the three minutes before the last tick.
			miTickHistorySize = 3;
		}

		//--- 
		~CQuotesServer()
		{
		}

		//--- запускает делегат обновления главного окна 
		void UpdateForm()
		{
			// UpdateForm, UpdatePositions and UpdateSubscribedInstrument all follow this pattern.
			// They act only when called from another thread while the main form exists.
			if ((Program.m_oMainForm != null) && Program.m_oMainForm.InvokeRequired)
			{
				Program.m_oMainForm.Invoke( new UpdateFormDelegate(Program.m_oMainForm.UpdateForm));
			}
		}
		//--- запускает делегат обновления главного окна 
		void UpdatePositions()
		{
			if ((Program.m_oMainForm != null) && Program.m_oMainForm.InvokeRequired)
			{
				Program.m_oMainForm.Invoke( new UpdatePositionsDelegate(Program.m_oMainForm.UpdatePositions));
			}
		}
		//--- запускает делегат обновления подписанных инструментов
		void UpdateSubscribedInstrument()
		{
			if ((Program.m_oMainForm != null) && Program.m_oMainForm.InvokeRequired)
			{
				Program.m_oMainForm.Invoke( new UpdateSubscribedInstrumentDelegate(Program.m_oMainForm.UpdateSubscribedInstrument));
			}
		}
		//--- запускает делегат закрытия главного окна
		void CloseMainForm()
		{
			// After the close has run on the form's thread, the global form reference is cleared
			// so the other helpers skip the form from then on.
			if((Program.m_oMainForm!=null)&&(Program.m_oMainForm.InvokeRequired))
			{
				Program.m_oMainForm.Invoke( new CloseMainFormDelegate(Program.m_oMainForm.Close));
				Program.m_oMainForm = null;
			}
		}

        //--- функция предназначена для отправки запроса на сервер 
        void SendString(string sData)
        {
            try
            {
                // Every command is one line ending in CRLF. Each character becomes one ASCII byte,
                // so sData.Length equals the byte count passed to Send.
                sData += "\r\n";
                Byte[] arCharBuffer = Encoding.ASCII.GetBytes(sData);
				m_oSocket.Send(arCharBuffer, sData.Length, SocketFlags.None);
            }
			catch (System.Net.Sockets.SocketException)
			{
				// A socket error while sending QUIT does not reconnect, so shutting down does not
				// open a new session.
				if(sData!="QUIT\r\n")
					Reconnect();
			}
            catch(Exception e)
            {
                Program.ExceptionMessage(e);
            }
		}

        //--- вызывается при окончании ReceiveAsync во время сеанса связи с сервером 
        private void ReceiveCallback(IAsyncResult ar)
        {
            // The state object carries the socket and the receive buffer from BeginReceive to this
            // callback.
            StateObject oStateObject = (StateObject)ar.AsyncState;
            try
            {
                int iBytesRead = oStateObject.m_oSocket.EndReceive(ar);
                // Zero bytes means the peer closed the connection. Reconnect starts a fresh
                // receive through Start, so this callback returns without re-arming on the old
                // socket.
                if (iBytesRead == 0)
                {
					Reconnect();
					return;
                } 
                else if (iBytesRead > 0) 
                {
                    // обработка полученного сообщения о запросе
                    string sIncomingMessage = "";
                    StringBuilder sbCharBuffer = new StringBuilder();
					sbCharBuffer.Append( Encoding.ASCII.GetString(oStateObject.m_arBuffer, 0, iBytesRead));
                    sIncomingMessage = sbCharBuffer.ToString();
                    // Keeps only this first chunk; data read later by the loops below is not
                    // stored here.
                    m_sReceiveBuffer = sIncomingMessage;

                    // Tick and ELST values are parsed with en-US, so "1.2114" reads as one point
                    // two one one four on any locale.
                    CultureInfo oCultureInfo = new CultureInfo("en-US", true);

					//обработка типов сообщения
					SERVER_STATE nState = m_nState; 
					switch (nState)
					{
						//последовательно устанавливаемое соединение с сервером
						case SERVER_STATE.CONNECT:
							// The test is a substring match, so "OK" anywhere in the chunk counts
							// as success; "BAD" is checked only when "OK" is absent.
							if (sIncomingMessage.IndexOf("OK") > -1) 
							{
								m_nState = SERVER_STATE.CONNECTED;
								m_sServerIdentificationString = sIncomingMessage.Substring(3);
							    // Logs in as "USER anonymous " followed by the account login; the
							    // answer is handled in CONNECTED.
							    SendString("USER anonymous "+ Program.m_oClient.oAccount.sLogin);
							}
							else if (sIncomingMessage.IndexOf("BAD") > -1) 
							{
								m_nState = SERVER_STATE.NOT_CONNECTED;
							}
						break;

						//если соединение с сервером установлено
						case SERVER_STATE.CONNECTED:
							//если имя пользователя опознано
							if (sIncomingMessage.IndexOf("OK") > -1) 
							{
								// The options go out as one block: OPT, two option lines and a
								// closing "." line. Its answer is handled in USER_LOGINED.
								m_nState = SERVER_STATE.USER_LOGINED;
								
								// устанавливаем опции
								SendString("OPT");

								//версия протокола
                                SendString("protocol-version=0.6");
								//контролируем состояние связи на сервере
                                SendString("keepalive=0");
                                SendString(".");

							}
							else if (sIncomingMessage.IndexOf("BAD") > -1) 
							{
								m_nState = SERVER_STATE.USER_NOT_LOGINED;
							}
						break;

						//если пользователь опознан на сервере
						case SERVER_STATE.USER_LOGINED:
							if (sIncomingMessage.IndexOf("OK") > -1) 
							{
							    // если задача переподключения в работе - то прерываем ее
							    if(m_oKeepAliveTicker!=null)
                                {
							        // Any older ticker is disposed first so only one runs. The new
							        // one below first fires after 10000 ms and then every 10000
							        // ms, sending HELO through KeepAliveCallback.
							        m_oKeepAliveTicker.Dispose();
							        m_oKeepAliveTicker = null; 
                                }

                                //контролируем состояние связи на сервере
                                m_oKeepAliveTicker = new Timer(KeepAliveCallback, null, 10000, 10000);

								// The state moves to SET_OPT_OK before LIST is sent, so the list
								// reply is parsed by that case.
								m_nState = SERVER_STATE.SET_OPT_OK;
                                
								// запрашиваем список инструментов
								SendString("LIST");
							}
							else if (sIncomingMessage.IndexOf("BAD") > -1) 
							{
								m_nState = SERVER_STATE.SET_OPT_BAD;
							}
						break;

						//последовательно устанавливаем инструменты
						case SERVER_STATE.SET_OPT_OK:
						{
							// Only the chunk received in this callback is parsed; no further reads
							// are made here. Lines are split at '\n', and the last character of
							// each block, the '\r', is cut off before use.
							string[] arIncomingBlocks = sIncomingMessage.Split('\n');
							//разбираем список инструментов
							foreach (string sBlock in arIncomingBlocks)
							{
							    // если блок пустой - то переходим к следующему блоку
								if (sBlock.Length == 0)
								{
									continue;
								}

                                // EUR/USD 'M' "" "" ''
                                // ZH MOEX 'M' "" "" 0
								string sLine = sBlock.Substring(0,sBlock.Length-1);

							    // если это одна точка - то переходим к следующему блоку
								if ((sLine == ".") || (sLine == "OK"))
								{
									// The "." ending the list and the "OK" line carry no
									// instrument.
									continue;
								}

                                // EUR/USD 'M' "" "" ''
                                // ZH MOEX 'M' "" "" 0
								string[] arIncomingParameters = sLine.Split(' ');

                                // EUR/USD
                                // ZH
								string sInstrumentName = arIncomingParameters[0];

                                // M
                                // MB
								string sFieldList = arIncomingParameters[1];

								//разбираем значения инструментов по полям
								foreach (char cField in sFieldList.ToCharArray())
								{
									if(cField=='M')
										continue;

                                    // EUR/USD 'M' "" "" ''
                                    // ZH MOEX 'M' "" "" 0
									CQuotesInstrument oQuotesInstrument = Program.GetInstrument(sInstrumentName, cField);
									// Positions are fixed: 0 name, 1 field letters, 2 type, 3
									// description, 4 precision digits. Each field letter other
									// than 'M' gives its own instrument keyed by name and letter,
									// so "MB" yields a single instrument for 'B'.
									oQuotesInstrument.sType = arIncomingParameters[2];
									oQuotesInstrument.sDescription = arIncomingParameters[3];
									oQuotesInstrument.nPrecisionDigits = Convert.ToInt32(arIncomingParameters[4]);
									oQuotesInstrument.nInfoSource = INSTRUMENT_INFO_SOURCE.SERVER;
									// Every listed instrument gets the same 22 symbols added in
									// this order.
									oQuotesInstrument.AddSymbol("M1");
									oQuotesInstrument.AddSymbol("M2");
									oQuotesInstrument.AddSymbol("M3");
									oQuotesInstrument.AddSymbol("M4");
									oQuotesInstrument.AddSymbol("M5");
									oQuotesInstrument.AddSymbol("M6");
									oQuotesInstrument.AddSymbol("M10");
									oQuotesInstrument.AddSymbol("M12");
									oQuotesInstrument.AddSymbol("M15");
									oQuotesInstrument.AddSymbol("M20");
									oQuotesInstrument.AddSymbol("M30");
									oQuotesInstrument.AddSymbol("H");
									oQuotesInstrument.AddSymbol("H2");
									oQuotesInstrument.AddSymbol("H3");
									oQuotesInstrument.AddSymbol("H4");
									oQuotesInstrument.AddSymbol("H6");
									oQuotesInstrument.AddSymbol("H8");
									oQuotesInstrument.AddSymbol("H12");
									oQuotesInstrument.AddSymbol("D");
									oQuotesInstrument.AddSymbol("W");
									oQuotesInstrument.AddSymbol("M");
									oQuotesInstrument.AddSymbol("Y");

									//читаем конфигурацию - если инструмент (с нужным полем) в списке подписанных - то установить флаг bIsSubscribed
									foreach (string sSubscribed in Program.m_config.arSubscribedInstruments)
									{
										// Config entries have the form "name field", e.g. "EUR/USD
										// B", and a match marks the instrument subscribed.
										string sInstrument = oQuotesInstrument.sName + " " + oQuotesInstrument.cField;
										if (sSubscribed == sInstrument)
											oQuotesInstrument.bIsSubscribed = true;
									}
								}
							}

                            // сообщаем, что получили список и все [LIST] поля инструментов
                            m_oServerLoginedEvent.Set();
							// Once the event above is set, the wait in UpdateInstrumentsData is
							// released, and only after that is the account flagged as logged in
							// and the state set to READY.
							Program.m_oClient.oAccount.IsLogined = true;
							m_nState = SERVER_STATE.READY;

							// With the state READY, this call sends REQU for the configured
							// instruments that have not been sent yet.
							UpdateInstrumentsData();
						}
						break; 

                        case SERVER_STATE.STOP_QUOTES_STREAM:
							if(sIncomingMessage.IndexOf("OK")>-1)
							{
								m_bIsStarted = false;
								m_nState = SERVER_STATE.READY;
							}
							else
							{
								// Any reply without OK throws. The outer catch reports it, and the
								// receive is still re-armed with the state unchanged.
								throw new Exception("STOP ERROR");
							}
						break;
						
						case SERVER_STATE.SUBSCRIBE_INSTRUMENTS:
							// Entered when UpdateInstrumentsData stopped the stream. On OK the
							// state returns to READY with the stream flagged stopped, so the call
							// below takes its REQU branch.
							if (m_bIsStarted)
							{
								if(sIncomingMessage.IndexOf("OK")>-1)
								{
									m_bIsStarted = false;
									m_nState = SERVER_STATE.READY;
								}
							}
							UpdateInstrumentsData();
						break;
				
						case SERVER_STATE.GET_LAST:
							if (sIncomingMessage.IndexOf("OK")>-1)
							{
								m_nState = SERVER_STATE.LAST;

								// The OK of the STOP has arrived, so LAST is sent; its data is
								// parsed in the LAST case.
								SendString("LAST");
							}
							else
							{
								throw new Exception("REQU ERROR");
							}
						break;

						case SERVER_STATE.GET_ELST:
							if (sIncomingMessage.IndexOf("OK")>-1)
							{
								m_nState = SERVER_STATE.ELST;
							
								// REQU was accepted, so ELST asks for the full last-value lines of
								// the instruments just listed.
								SendString("ELST"); 
							}
							else
							{
								throw new Exception("REQU ERROR"); 
							}
						break;

						case SERVER_STATE.GET_HISN:
							if (sIncomingMessage.IndexOf("OK") > -1)
							{
								m_nState = SERVER_STATE.HISN;
								SendString("HISN");
								
								// Sends HISN and then one line of name, field letter and "1", e.g.
								// "EUR/USD A 1", closed by ".".
								string sTickReq = mRequestedInstrument.sName + " " + mRequestedInstrument.cField + " 1";
								SendString(sTickReq);
								SendString(".");
							}
						else
						{
							throw new Exception("REQU ERROR");
						}
						break;


					case SERVER_STATE.GET_HIST:
						if (sIncomingMessage.IndexOf("OK") > -1)
						{
							DateTime	dt = DateTime.Now;
							DateTime	dtStart = DateTime.Now;
							// The HISN step moves here only after it has parsed a tick, so the
							// history window is built from that tick.
							if (mTickHistory != null)
							{
						
								m_nState = SERVER_STATE.HIST;
								//---
								
								string sLine	= mTickHistory.sName;
								dt = mTickHistory.dtValueTime;
								// Example with the default size of 3: a last tick at 10:05:30
								// gives a start of 10:02:30.
								dtStart = dt.AddMinutes(-miTickHistorySize);
								
								// Request line layout: name, first field letter, start time, start
								// date, end time, end date. The time and date formats use quoted
								// separators, so the locale does not change them.
								sLine += " "+ mTickHistory.sField[0] + " "+ dtStart.ToString("HH':'mm':'ss") +" "+ dtStart.ToString("dd'/'MM'/'yyyy") +" "+ dt.ToString("HH':'mm':'ss") + " "+ dt.ToString("dd'/'MM'/'yyyy");

								SendString("HIST"); 
                    
								SendString(sLine);
								SendString(".");
							}
							else
							{
								if (nState == SERVER_STATE.QUOTES_STREAM)
								{
									
								}
								else
								{
									m_nState = SERVER_STATE.READY;
									StartQuotesStream();
								}
							}
						}
						else
						{
							throw new Exception("REQU ERROR");
						}
						break;

						case SERVER_STATE.QUOTES_STREAM:
						case SERVER_STATE.LAST:
							{
								// Reads synchronously until the text ends with CRLF. This is done
								// before the next BeginReceive is armed, so no asynchronous read
								// competes for the data.
								while (sIncomingMessage[sIncomingMessage.Length-1]!='\n'||sIncomingMessage[sIncomingMessage.Length-2]!='\r')
								{
									Byte[] arCharBuffer = new byte[5000];
									int iBytesCounter = m_oSocket.Receive(arCharBuffer); 
									if (iBytesCounter == 0)
									{
										Reconnect();
										return;
									}
									StringBuilder sbMoreChars = new StringBuilder();
									sbMoreChars.Append( Encoding.ASCII.GetString(arCharBuffer, 0, iBytesCounter)); 
									sIncomingMessage += sbMoreChars.ToString();
								};

								string[] arIncomingBlocks = sIncomingMessage.Split('\n');
								foreach (string sBlock in arIncomingBlocks)
								{
									if (sBlock.Length == 0) continue;
									string sLine = sBlock.Substring(0,sBlock.Length-1);
									if (sLine=="."||sLine=="OK") continue;
									string[] arIncomingParameters = sLine.Split(' ');
									// Only lines with exactly six parts are ticks: name, field,
									// time, date, value, volume. Other lines are ignored.
									if (arIncomingParameters.Length == 6 )
									{
										string sInstrument = arIncomingParameters[0];
										string sField = arIncomingParameters[1];

										CQuotesInstrument oCQuotesInstrument = Program.GetInstrument(sInstrument, sField[0]);
										// Date and time are joined as "dd/MM/yyyy HH:mm:ss"; the
										// time comes before the date on the line.
										oCQuotesInstrument.dtValueTime  = DateTime.ParseExact(arIncomingParameters[3] + " " + arIncomingParameters[2], "dd'/'MM'/'yyyy' 'HH':'mm':'ss", null);
										oCQuotesInstrument.fValue = float.Parse(arIncomingParameters[4], oCultureInfo);
										oCQuotesInstrument.fTickVolume = float.Parse(arIncomingParameters[5]);
										
										//---
										m_oLastChangedInstrument = oCQuotesInstrument;
										// Only while the main form shows the chart.
										if (Program.m_oMainForm != null && Program.m_oMainForm.m_oGraphic != null &&
											(sInstrument == Program.m_oMainForm.m_oGraphic.m_oSymbol.oInstrument.sName) &&
											(oCQuotesInstrument.cField ==Program.m_oMainForm.m_oGraphic.m_oSymbol.oInstrument.cField))
										{								
											// A copy of the tick is appended to the instrument's
											// history, and the chart is told, only when name and
											// field match the instrument shown on the chart.
											CTickHistory	oHistory = new CTickHistory();

											oHistory.cField = sField[0];
											oHistory.dtValueTime = oCQuotesInstrument.dtValueTime;
											oHistory.fValue = oCQuotesInstrument.fValue;
											oHistory.sName = sInstrument ;
											oHistory.fVolume = float.Parse(arIncomingParameters[5]);
											oCQuotesInstrument.mTickHistory.Add(oHistory);
											TickReceived();
										}
										// Only the instrument name is compared here, not the
										// field.
										if (sInstrument == Program.m_config.msTickGraphInstrument)
										{

											if (oCQuotesInstrument.mTickHistory.Count > 0)
											{
												DateTime dt = oCQuotesInstrument.mTickHistory[0].dtValueTime;
												// ts.Minutes is the minutes component, -59 to 59,
												// not the total. Example: the oldest tick at
												// 10:01:10 and a new one at 10:04:20 give -3:10, so
												// iDiff is 3, which is more than 3 - 1, and trimming
												// runs.
												TimeSpan ts = dt - oCQuotesInstrument.dtValueTime;
												int iDiff = System.Math.Abs(ts.Minutes);
												if (iDiff>miTickHistorySize - 1)
												{
													int iFirst = -1;
													int iCurrent = -1;
													// Removes leading ticks while they share the oldest
													// tick's minute of the hour, and stops at the first
													// tick in another minute. RemoveAt followed by i--
													// keeps the index at 0.
													for (int i = 0; i < oCQuotesInstrument.mTickHistory.Count; i++)
													{
														CTickHistory oHTItem = oCQuotesInstrument.mTickHistory[i];
														iCurrent = oHTItem.dtValueTime.Minute;
														if (iFirst == -1) iFirst = iCurrent;
														
														if (iCurrent != iFirst) break;
														iFirst = iCurrent;
														oCQuotesInstrument.mTickHistory.RemoveAt(i);
														i--;
													}
												}
											}
												// The new tick is appended whether or not trimming
												// happened.
												CTickHistory oTitem = new CTickHistory();
												oTitem.cField = sField[0];
												oTitem.dtValueTime = oCQuotesInstrument.dtValueTime;
												oTitem.fValue = oCQuotesInstrument.fValue;
												oTitem.sName = sInstrument;
												
												oCQuotesInstrument.mTickHistory.Add(oTitem);
												HistoryTickReceived();
										}
									}
								}

								// The form is refreshed once per chunk, after all lines are
								// applied.
								UpdatePositions();
								UpdateSubscribedInstrument();
								// A LAST reply ends the request, so the stream is resumed.
								// StartQuotesStream sends STAR only if the stream is flagged
								// stopped.
								if (nState == SERVER_STATE.QUOTES_STREAM)
								{
									//---
								}
								else
								{
									m_nState = SERVER_STATE.READY;
									StartQuotesStream();
								}
							}
							break;

								case SERVER_STATE.ELST:
							{
								// Same read-to-CRLF loop as in the stream states.
								while (sIncomingMessage[sIncomingMessage.Length-1]!='\n'||sIncomingMessage[sIncomingMessage.Length-2]!='\r')
								{
									Byte[] arCharBuffer = new byte[5000];
									int iBytesCounter = m_oSocket.Receive(arCharBuffer); 
									if (iBytesCounter == 0)
									{
										Reconnect();
										return;
									}
									StringBuilder sbMoreChars = new StringBuilder();
									sbMoreChars.Append( Encoding.ASCII.GetString(arCharBuffer, 0, iBytesCounter)); 
									sIncomingMessage += sbMoreChars.ToString();
								};
								string[] arIncomingBlocks = sIncomingMessage.Split('\n');
								//для каждого инструмента
								foreach (string sBlock in arIncomingBlocks)
								{
									if (sBlock.Length == 0) continue;

									string sLine = sBlock.Substring(0,sBlock.Length-1);
									//пропускаем точку
									if (sLine=="."||sLine=="OK") continue;
									// Positions used: 3 date, 4 time, 8 value, 5 to 7 open, high
									// and low, 10 to 13 the times of the high and the low.
									string[] arIncomingParameters = sLine.Split(' ');

									//формат: name,field,DD/MM/YYYY,hh24/mi/ss,last,OP,HI,LO,SE,BID,OFR,HD,HT,LD,LT
									//инструкция: EUR/USD P 14/07/2006 09:08:28 1.2114 1.2214 1.2214 1.2213 1.2214 14/07/2006 09:08:28 14/07/2006 09:06:08
									
									//сохраняем данные
									string sInstrument = arIncomingParameters[0];
									string sField = arIncomingParameters[1];

									CQuotesInstrument oCQuotesInstrument = Program.GetInstrument(sInstrument, sField[0]);
									
									// Each group has its own try, so a line that is too short or
									// badly formatted keeps the groups already set. Example: a
									// nine-part line sets the time, value, open, high and low but
									// leaves the high and low times unchanged.
									try
									{
										oCQuotesInstrument.dtValueTime  = DateTime.ParseExact(arIncomingParameters[4] + " " + arIncomingParameters[3], "dd'/'MM'/'yyyy' 'HH':'mm':'ss", null);
									}
									catch(Exception)
									{}

									try
									{
										oCQuotesInstrument.fValue = float.Parse(arIncomingParameters[8], oCultureInfo);
									}
									catch(Exception)
									{}

									try
									{
										oCQuotesInstrument.fOpen = float.Parse(arIncomingParameters[5], oCultureInfo);
										oCQuotesInstrument.fHigh = float.Parse(arIncomingParameters[6], oCultureInfo);
										oCQuotesInstrument.fLow = float.Parse(arIncomingParameters[7], oCultureInfo);
									}
									catch(Exception)
									{}

									try
									{
										oCQuotesInstrument.dtHighValueTime  = DateTime.ParseExact(arIncomingParameters[11] + " " + arIncomingParameters[10], "dd'/'MM'/'yyyy' 'HH':'mm':'ss", null);
										oCQuotesInstrument.dtLowValueTime = DateTime.ParseExact(arIncomingParameters[13] + " " + arIncomingParameters[12], "dd'/'MM'/'yyyy' 'HH':'mm':'ss", null);
									}
									catch(Exception)
									{}
									//---
									m_oLastChangedInstrument = oCQuotesInstrument;
								}

								UpdatePositions();
								UpdateSubscribedInstrument();
								// An ELST reply always arrives in ELST, never while streaming, so
								// this resumes the stream.
								if (nState == SERVER_STATE.QUOTES_STREAM)
								{
									//---	
								}
								else
								{
									m_nState = SERVER_STATE.READY;
									StartQuotesStream();
								}
								//---
								 if ((Program.m_oMainForm!=null)&&(Program.m_oMainForm.mTickGraphic!=null))
								 {
									 // When a tick graphic exists, its instrument and fields come
									 // from the config, and the history sequence starts. That
									 // sequence sets GET_HISN and sends STOP right after the STAR
									 // above.
									 Program.m_oMainForm.mTickGraphic.msName = Program.m_config.msTickGraphInstrument;
									 Program.m_oMainForm.mTickGraphic.marTickGraphField = Program.m_config.arTickGraphField;
									 UpdateTickHistory(Program.m_config.msTickGraphInstrument);
								 }
							}			
							break;

						case SERVER_STATE.HIST:
							{
								int iBytesCounter = 0;

								// считывание полных данных: the reply ends at its "." line, which the
								// OK of a STOP sent meanwhile from the window's thread may follow
								try
								{
									// The loop stops when the text ends with a "." line or
									// contains one followed by more data.
									while (!sIncomingMessage.EndsWith(".\r\n") && sIncomingMessage.IndexOf("\n.\r\n") < 0)
									{
										iBytesCounter = 0;
										Byte[] arCharBuffer = new byte[5000];
										iBytesCounter = m_oSocket.Receive(arCharBuffer);
										if (iBytesCounter == 0)
										{
											Reconnect();
											return;
										}
										StringBuilder sbMoreChars = new StringBuilder();
										sbMoreChars.Append(Encoding.ASCII.GetString(arCharBuffer, 0, iBytesCounter));
										sIncomingMessage += sbMoreChars.ToString();
									}
								}
								catch (Exception e)
								{
                                    Program.ExceptionMessage(e);
								}

								// Lines are split at '\n' and lose their trailing character, as in
								// the other handlers.
								string[] arIncomingBlocks = sIncomingMessage.Split('\n');

								//передаем тики графику
								CQuotesInstrument oRequestedInstrument = null;
								foreach (string sBlock in arIncomingBlocks)
								{
									if (sBlock.Length == 0)
										continue;
									string sLine = sBlock.Substring(0, sBlock.Length - 1);
									//пропускаем точку
									if (sLine == "." || sLine == "OK")
										continue;
									CTickHistory	oItemForGraph = ParseTickHistory(sLine);

									// The first line that parses picks the instrument and clears
									// its history; every parsed line after that is appended to it.
									if (oRequestedInstrument==null && oItemForGraph!=null)
									{
										oRequestedInstrument = Program.GetInstrument(oItemForGraph.sName, oItemForGraph.cField);
										oRequestedInstrument.mTickHistory.Clear();
									}

									if (oItemForGraph!=null)
									{
										oRequestedInstrument.mTickHistory.Add(ParseTickHistory(sBlock)); 
									}
								}


								// More fields are queued: the first is taken off and its history
								// requested for the same instrument name. With the queue filled by
								// UpdateTickHistory, history for A is followed by history for B,
								// and then the else branch resumes streaming.
								if (arTickGraphField.Count > 0)
								{
									string sField = arTickGraphField[0];
									arTickGraphField.Remove(sField);
									GetLastTick(mRequestedInstrument.sName, sField);
								}
								else
								{
									UpdateSubscribedInstrument();

									m_nState = SERVER_STATE.READY;
									StartQuotesStream();
								}

								// Runs after every finished field, so the graph redraws once per
								// field.
								HistoryTickReceived();
							}	
							break;
								
						case SERVER_STATE.HISN:
							// Reads up to the "." line the same way as HIST; a read error is
							// reported and whatever arrived is parsed.
							try
							{
								while (!sIncomingMessage.EndsWith(".\r\n") && sIncomingMessage.IndexOf("\n.\r\n") < 0)
								{
									int iBytesCounter = 0;
									Byte[] arCharBuffer = new byte[5000];
									iBytesCounter = m_oSocket.Receive(arCharBuffer);
									if (iBytesCounter == 0)
									{
										Reconnect();
										return;
									}
									StringBuilder sbMoreChars = new StringBuilder();
									sbMoreChars.Append(Encoding.ASCII.GetString(arCharBuffer, 0, iBytesCounter));
									sIncomingMessage += sbMoreChars.ToString();
								}
							}
							catch (Exception e)
							{
								Program.ExceptionMessage(e);
							}

							//обработка данных
							try
							{
								// Starts from a fresh instance that each parsed line replaces, so
								// the last valid line in the reply wins.
								mTickHistory = new CTickHistory();
								string[] arIncomingBlocks = sIncomingMessage.Split('\n');
								foreach (string sBlock in arIncomingBlocks)
								{
									if (sBlock.Length == 0)
										continue;
									string sLine = sBlock.Substring(0, sBlock.Length - 1);
									//пропускаем точку
									if (sLine == "." || sLine == "OK")
										continue;
									CTickHistory	oItemForGraph = ParseTickHistory(sLine);
									
									if (oItemForGraph != null)
									{
										mTickHistory = oItemForGraph;
									}
								}
							}
							catch (Exception e)
							{
								Program.ExceptionMessage(e);
							}

							try
							{
								// A tick that parsed carries a name; then its instrument's history
								// is cleared and the history request goes ahead.
								if ((mTickHistory != null) && (mTickHistory.sName != null))
								{
									CQuotesInstrument oRequestedInstrument = Program.GetInstrument(mTickHistory.sName, mTickHistory.sField[0]);
									oRequestedInstrument.mTickHistory.Clear();

									// GET_HIST is set before STOP goes out so its OK is handled
									// there. The stream is flagged stopped so STAR is sent again
									// later.
									m_nState = SERVER_STATE.GET_HIST;
									m_bIsStarted = false;
									SendString("STOP");
								}
								else
								{
									// Without a usable tick no history is requested; the form is
									// told and streaming resumes.
									HistoryTickReceived();
									UpdateSubscribedInstrument();

									m_nState = SERVER_STATE.READY;
									StartQuotesStream();
								}
							}
							catch (Exception e)
							{
								Program.ExceptionMessage(e);
							}
							break;

					case SERVER_STATE.QUIT:
						{
							// Reached on the first reply after Stop sent STOP during streaming.
							// The ticker is disposed and QUIT is sent.
							if(m_oKeepAliveTicker!=null)
							{
								m_oKeepAliveTicker.Dispose();
								m_oKeepAliveTicker = null; 
							}

							SendString("QUIT");
							m_oSocket.Shutdown(SocketShutdown.Receive);
							// Returning here skips re-arming the receive, ending this session's
							// read loop.
							return ;
						}         
					}
				}
			}
			catch(SocketException )
			{
				// A socket error reconnects and returns; Start arms the receive on the new socket.
				Reconnect();
				return;
			}
            catch (Exception e)
            {
                // Any other error, e.g. one of the "ERROR" exceptions above, is reported, and the
                // receive below is still re-armed.
                Program.ExceptionMessage(e);
            }

			// продолжаем слушать сервер
			try
			{
				// The receive is re-armed only while not quitting and still connected.
				if (m_nState != SERVER_STATE.QUIT && oStateObject.m_oSocket.Connected)
                {
        			// The same state object and buffer are reused for the next chunk.
        			oStateObject.m_oSocket.BeginReceive(oStateObject.m_arBuffer, 0, StateObject.m_nBufferSize, SocketFlags.None,
			        		new AsyncCallback(ReceiveCallback), oStateObject);
                }
			}
			catch(SocketException )
			{
				Reconnect();
			}
            catch (Exception e)
            {
                Program.ExceptionMessage(e);
            }
		}

        //--- старт обработки котировок
		private void StartQuotesStream()
		{
			// Sends STAR only once while started; the state becomes QUOTES_STREAM in either case.
			if (!m_bIsStarted)
			{
				SendString("STAR");
				m_bIsStarted = true;
			}
			m_nState = SERVER_STATE.QUOTES_STREAM;
		}

        //--- остановка обработки котировок
		private void StopQuotesStream()
		{
			if (m_bIsStarted)
			{
				SendString("STOP");
				// The flag stays set until the OK of STOP arrives in the STOP_QUOTES_STREAM step.
				m_nState = SERVER_STATE.STOP_QUOTES_STREAM;
			}
		}

        //--- подписка на инструмент 
		public bool SubscribeInstrument(string sName, char cField)
		{
			// The name must not be empty, since its first character is read.
			if (sName[0]=='.' && cField=='A') cField = 'L';//workaround for last not work in case .NQ CFD IB
			if (sName[0]=='.' && cField=='B') cField = 'P';
			CQuotesInstrument oQuotesInstrument = Program.GetInstrument(sName, cField);
			// The instrument is marked subscribed even when the config entry already exists; that
			// case returns false.
			oQuotesInstrument.bIsSubscribed = true;
			string sInstrument = sName +" "+ cField;
			foreach (string sSubscribed in Program.m_config.arSubscribedInstruments)
			{
				if (sSubscribed == sInstrument)
					return false;
			}
			// Nothing is sent here; UpdateInstrumentsData later finds the new entry because it is
			// missing from m_arSubscribedInstruments.
			Program.m_config.arSubscribedInstruments.Add(sInstrument); 
			return true;
		}

        //--- отписка от инструмента
		public void UnsubscribeInstrument(string sName, char cField)
		{
			if (sName[0]=='.' && cField=='A') cField = 'L';//workaround for last not work in case .NQ CFD IB
			if (sName[0]=='.' && cField=='B') cField = 'P';
			CQuotesInstrument oQuotesInstrument = Program.GetInstrument(sName, cField);
			oQuotesInstrument.bIsSubscribed = false;
			// Only local state changes: the flag and the config entry. No command is sent, and the
			// list of sent instruments keeps the entry.
			Program.m_config.arSubscribedInstruments.Remove(sName +" "+ cField);
		}

        public bool UpdateInstrumentsData()
        {
            // Blocks until the LIST reply has been parsed. A caller that runs before login waits
            // here.
            m_oServerLoginedEvent.WaitOne();

			bool bIsUpdated = false;

			//---
			try
			{
				//проверяем необходимость запроса нового инструментария
				List<string> arNewSubscribedInstrument = new List<string>();

                // New entries are config entries not yet sent; e.g. a config of [A, B] with [A]
                // already sent gives [B].
                foreach (string sSubscribed in Program.m_config.arSubscribedInstruments)
				{
					int i = 0;
                    for (i = 0; i < m_arSubscribedInstruments.Count; i++)
                        if (m_arSubscribedInstruments[i] == sSubscribed)
                            break;

                    if (i == m_arSubscribedInstruments.Count)
                    	arNewSubscribedInstrument.Add(sSubscribed);
				}

				//если есть добавки - их запрашиваем
				if (arNewSubscribedInstrument.Count > 0)
				{
					//---
                    if (m_nState == SERVER_STATE.QUOTES_STREAM || m_nState == SERVER_STATE.READY)
					{
                        //если список подписанных инструментов не пуст
						if (Program.m_arQuotesInstruments.Count > 0)
						{
                            // While streaming, it only stops the stream and returns false. The OK,
                            // handled in SUBSCRIBE_INSTRUMENTS, calls this method again, which
                            // then takes the REQU branch.
                            if(m_bIsStarted)
							{
								m_nState = SERVER_STATE.SUBSCRIBE_INSTRUMENTS;
                                SendString("STOP");
							}
				            else
							{
								//открываем поток на получение данных (REQU)
								m_nState = SERVER_STATE.GET_ELST;
								// The block is REQU, one "name field" line per new instrument and
								// a closing "."; its OK is handled in GET_ELST. Entries count as
								// sent as soon as they are written.
								SendString("REQU");

								//запрашиваем (IDLE_GET_IDS_ARRAY) список инструментов из конфигурации 
								foreach(string sSubscribed in arNewSubscribedInstrument)
								{
									SendString(sSubscribed);
                                    m_arSubscribedInstruments.Add(sSubscribed);
                                }

								//завершаем запрос
								SendString(".");
								// True only when REQU was sent; states other than READY and
								// QUOTES_STREAM return false and leave the entries for a later
								// call.
								bIsUpdated = true;
							}
						}
					}
				}
			}
			catch(Exception e)
			{
				Program.ExceptionMessage(e);
			}

			return bIsUpdated;
		}

		public void UpdateTickHistory(string asInstrument)
		{
			// Any pending fields are dropped: field A is requested now and B is queued for the
			// HIST step.
			arTickGraphField.Clear();
			arTickGraphField.Add("B");

			GetLastTick(asInstrument, "A");
		}

        public void GetLastTick(string asInstrument, string asField)
        {
			try
			{
				// The state is set before STOP goes out so its OK triggers the HISN request built
				// from mRequestedInstrument. asField must not be empty.
				m_nState = SERVER_STATE.GET_HISN;
				mRequestedInstrument = new CQuotesInstrument();
				mRequestedInstrument.cField = asField[0];
				mRequestedInstrument.sName = asInstrument;
				SendString("STOP");

			}
			catch (Exception e)
			{
				Program.ExceptionMessage(e);
			}
        }

		//--- возвращает запрошенные данные -------- <<<
        public float GetInstrumentData(string sName, char cField)
        {
            // Returns the instrument's stored value for the given name and field letter.
            CQuotesInstrument oQuotesInstrument = Program.GetInstrument(sName, cField);
			
			return oQuotesInstrument.fValue;
        }

		//--- попытка входа сервер - START -------- >>>
		public override void Start()
		{
			try
			{
				// Connect blocks until a server accepts; the first chunk on the new socket is then
				// read in CONNECT state. Reconnect also comes back here from the receive thread.
				Connect();

				StateObject oStateObject = new StateObject();
				oStateObject.m_oSocket = m_oSocket;
				m_oSocket.BeginReceive(oStateObject.m_arBuffer, 0, StateObject.m_nBufferSize, SocketFlags.None,
							new AsyncCallback(ReceiveCallback), oStateObject);
			}
			catch(Exception e)
			{
				Program.ExceptionMessage(e);
			}
		}

		//--- попытка выхода сервер - STOP -------- >>>
		public override void Stop()
		{
			try
			{
                // если задача переподключения в работе - то прерываем ее
                if(m_oKeepAliveTicker!=null)
                {
					m_oKeepAliveTicker.Dispose();
					m_oKeepAliveTicker = null; 
				}

				if(m_oSocket!=null)
				{
					// While streaming, STOP is sent and the state set to QUIT, so the OK is
					// handled by the QUIT step; otherwise QUIT is sent at once and receiving is
					// shut down.
					if(m_bIsStarted)
					{
                        SendString("STOP");
                        m_nState = SERVER_STATE.QUIT;
					}
					else
					{
                        SendString("QUIT");
                        m_oSocket.Shutdown(SocketShutdown.Receive);
					}
				}
			}
			catch(Exception e)
			{
				Program.ExceptionMessage(e);
			}
		}

        //--- вызывается при окончании времени контроля состояния связи с сервером
        public void KeepAliveCallback(Object stateInfo)
        {
            // Runs on a timer thread every 10 s; a socket error while sending leads to Reconnect
            // through SendString.
            SendString("HELO");
        }

        //---
        private void Reconnect()
        {
            // The sent list is cleared so every configured instrument is requested again after the
            // next login.
            m_arSubscribedInstruments.Clear();

			//если выхода из программы нет - подключаемся
			if (!Program.m_bExit)
			{
				try
				{
				    // если задача переподключения в работе - то прерываем ее
				    if(m_oKeepAliveTicker!=null)
                    {
						m_oKeepAliveTicker.Dispose();
						m_oKeepAliveTicker = null; 
					}

                    // Errors from closing the old socket are reported, and the state reset and
                    // Start still run.
                    m_oSocket.Shutdown(SocketShutdown.Receive);
					m_oSocket.Close();
				}
				catch(Exception e)
				{
					Program.ExceptionMessage(e);
				}
				//---
				m_nState = SERVER_STATE.CONNECT;
				// CONNECT and a stopped stream make the new session start from the greeting.
				m_bIsStarted = false;

                Start();
            }
		}

        //---
        public void ResetTickEvent()
        {
            // Replaces the event instead of resetting it, so code still holding the old instance
            // keeps that one.
            mTickHistoryEvent = new ManualResetEvent(false);
        }

		//--- попытка установления соединения
		protected override bool Connect()
		{
            // Each pass resolves the three configured hosts again and collects one endpoint per
            // address. A host that fails to resolve is skipped silently.
            while (true)
            {
			    //останавливаем все существующие потоки
			    m_arHostEndPoints.Clear();

			    //соединяемся с указанными серверами (идентфиикатор и порт берем из конфигурации)
			    string	sServerIP = Program.m_config.TickerServerPrimaryIP;
			    int		iServerPort = Program.m_config.TickerServerPrimaryIPPort;

			    try
			    {
				    // соединяемся с первым сервером
				    IPHostEntry oPrimaryIpHostInfo = System.Net.Dns.GetHostEntry(sServerIP);
				    foreach (IPAddress oIPAddress in oPrimaryIpHostInfo.AddressList)
				    {
					    IPEndPoint oHostEndPoint;
					    oHostEndPoint = new IPEndPoint(oIPAddress, iServerPort);
					    m_arHostEndPoints.Add(oHostEndPoint);
				    }
			    }
			    catch (Exception )
			    {
			    }

			    //---
			    sServerIP = Program.m_config.TickerServerSecondaryIP;
			    iServerPort = Program.m_config.TickerServerSecondaryIPPort;

			    try
			    {
				    // соединяемся со вторым сервером
				    IPHostEntry oSecondaryIpHostInfo = System.Net.Dns.GetHostEntry(sServerIP);
				    foreach (IPAddress oIPAddress in oSecondaryIpHostInfo.AddressList)
				    {
					    IPEndPoint oHostEndPoint;
					    oHostEndPoint = new IPEndPoint(oIPAddress, iServerPort);
					    m_arHostEndPoints.Add(oHostEndPoint);
				    }
			    }
			    catch (Exception )
			    {
			    }

			    //---
			    sServerIP = Program.m_config.TickerServerThirdIP;
			    iServerPort = Program.m_config.TickerServerThirdIPPort;

			    try
			    {
				    // соединяемся с третьим сервером
				    IPHostEntry oThirdIpHostInfo = System.Net.Dns.GetHostEntry(sServerIP);
				    foreach (IPAddress oIPAddress in oThirdIpHostInfo.AddressList)
				    {
					    IPEndPoint oHostEndPoint;
					    oHostEndPoint = new IPEndPoint(oIPAddress, iServerPort);
					    m_arHostEndPoints.Add(oHostEndPoint);
				    }
			    }
			    catch (Exception )
			    {
			    }

                // проблемы со связью, ничего не соединили, сообщаем
                if(m_arHostEndPoints.Count==0)
                {
                    // With no endpoint at all, it sleeps in 5 s steps until one of the two Program
                    // checks ends the wait; if the exit flag is set meanwhile, the thread is
                    // aborted.
                    while(!Program.ShowLoseInternetMessage() && !Program.m_bSomeoneConnected)
                    {
						if (Program.m_bExit)
						{
							Thread.CurrentThread.Abort();
							return false;
						}
                        System.Threading.Thread.Sleep(5000);
                    }
                }

                //дали добро на выход
                Program.m_bSomeoneConnected = true;

			    //---
			    m_oSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			    // Endpoints are tried in random order. A failed one is removed, and when none
			    // remain the outer loop resolves all hosts again.
			    while(m_arHostEndPoints.Count>0)
			    {
				    Random rand = new Random();
				    //берем случайный сервер из списка
				    int randomNum = rand.Next(0, m_arHostEndPoints.Count);
				    IPEndPoint oHostEndPoint = m_arHostEndPoints[randomNum];

				    try
				    {
					    //пробуем соединиться
					    m_oSocket.Connect(oHostEndPoint);
				    }
				    catch (Exception )
				    {
                        Program.Log("Quotes server connect failed "+oHostEndPoint.Address.ToString()+":"+oHostEndPoint.Port.ToString());

						//удалить сервер из списка (не получилось до него достучаться)
						m_arHostEndPoints.Remove(oHostEndPoint);

					    //берем новый
					    continue;
				    }

                    while(true)
                    {
                        try
                        {
    				        // отправляем серверу 0 байт (неблокирующий режим)
	    			        byte[] arPingBytes = new byte[1];
		    		        // A zero-byte send checks the connection. Winsock error 10035
		    		        // (WSAEWOULDBLOCK) is retried every 100 ms, any other socket error
		    		        // drops the endpoint, and other exceptions are retried.
		    		        m_oSocket.Send(arPingBytes, 0, SocketFlags.None);

						    //проверка что сервер не недоступен
						    if (m_oSocket.Connected)
						    {
                                Program.Log("Quotes server connected "+oHostEndPoint.Address.ToString()+":"+oHostEndPoint.Port.ToString());
						        //возвращаем вооот это =-)
						        return true;
						    }
                        }
                        catch (SocketException e)
                        {
                            //если отключен неблокирующий режим
						    if (e.NativeErrorCode.Equals(10035))
                            {
                                Thread.Sleep(100);
							    //пробуем дождаться
							    continue;
                            }
                            Program.Log("Quotes server connect failed "+oHostEndPoint.Address.ToString()+":"+oHostEndPoint.Port.ToString());

                            //иначе хреновый сервер, сваливаем
                            m_arHostEndPoints.Remove(oHostEndPoint);
                            break;
                        }
                        catch (Exception )
                        {
                            //неизвестный хреновый сигнал - пробуем дальше 
                            Thread.Sleep(100);
                        }
                    }
			    }
            }
		}

		/// <summary>
		/// Expects "name field time date value", e.g. "EUR/USD A 10:05:30 dd/MM/yyyy 1.2114", and
		/// ignores any further parts. Returns null when any part is missing or does not parse.
		/// </summary>
		public CTickHistory ParseTickHistory(string asData)
		{
			CTickHistory oTItem = null;

			//разрезаем данные на части >>>
			string[] arIncomingParameters = asData.Split(' ');

			//проверяем корректность данных >>>
			try
			{
				string sDataItemName = arIncomingParameters[0];
				string sField = arIncomingParameters[1];
				DateTime dtValueTime = DateTime.ParseExact(arIncomingParameters[3] + " " + arIncomingParameters[2], "dd'/'MM'/'yyyy' 'HH':'mm':'ss", null);
				string sDataValue = arIncomingParameters[4];
				oTItem = new CTickHistory();

				oTItem.sName = sDataItemName;
				oTItem.cField = sField[0];
				oTItem.dtValueTime = dtValueTime;
				// Parsed with en-US, so "1.2114" gives 1.2114 on any locale.
				oTItem.fValue = float.Parse(sDataValue, mCulture);
			}
			catch (Exception e)
			{
				Program.ExceptionMessage(e);
				// Logs the raw date, time and value parts so a rejected line can be read in the
				// log.
				Program.Log("ParseTickHistory() format Exception:" + arIncomingParameters[3] + " " + arIncomingParameters[2] + "|" + arIncomingParameters[4] + "|");
			}
			return oTItem;
		}
	}
}
