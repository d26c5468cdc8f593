using UnityEngine;
using System;
using System.Collections.Generic;
#if UNITY_IPHONE || UNITY_ANDROID
using Vector3 = UnityEngine.Vector3;
using Vector2 = UnityEngine.Vector2;
using Rect = UnityEngine.Rect;
#endif
using System.Net.Mail;

namespace Welderix.Util {
    public class Console : MonoBehaviour
    {
        public static readonly Version version = new Version(1, 0);
        const int margin = 20;
        Vector2 scrollPos;

        bool show;
        bool collapse;

        //error and send buttons disabled if false
        bool hasError = false;

        public string AppName = "";
        public string SmtpHost = "mail.mailer.example";
        public int SmtpPort = 25;

        //retrieval corners (in pixels)
        public float CornerSize = 60;

        //security, stop input from passing through
        byte corners = 0;

        //keycode to show or hide console window
        public KeyCode toggleKey = KeyCode.BackQuote;

        //store messages
        List<ConsoleMessage> entries = new List<ConsoleMessage>();

        //set window restraints
        Rect windowRect = new Rect(margin, margin, Screen.width - (margin * 2), Screen.height > 240 ? 200 : Screen.height - (margin * 2));

        //labels
        GUIContent clearLabel = new GUIContent("Clear", "Clear the contents of the console.");
        GUIContent sendLabel = new GUIContent("Send Report", "Send an error report to the developer with the contents of this log and quit the application.");
        GUIContent collapseLabel = new GUIContent("Collapse", "Hide repeated messages.");


        //Capture debug messages and store as a Log entity
        void OnEnable()
        {
            Application.RegisterLogCallback(HandleLog);
        }
        void OnDisable()
        {
            Application.RegisterLogCallback(null);
        }

        void Update()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.OSXWebPlayer:
                case RuntimePlatform.WindowsWebPlayer:
                case RuntimePlatform.NaCl:
                case RuntimePlatform.LinuxPlayer:
                case RuntimePlatform.FlashPlayer:
                    //is this the toggle key?
                    if (Input.GetKeyDown(toggleKey))
                        show = !show;
                    break;


                //retrieval by clicking corners of the screen
                case RuntimePlatform.Android:
                case RuntimePlatform.IPhonePlayer:
                    if (Input.touchCount > 0)
                    {
                        foreach (Touch t in Input.touches)
                            //touched screen last frame
                            if(t.phase == TouchPhase.Ended)
                                //has a single tap?
                                if (t.tapCount == 1)
                                    //to prevent stray taps
                                    if (t.deltaPosition.magnitude < 10)
                                    {
                                        //is touch in the midle of the screen?
                                        if((t.position.x > CornerSize && t.position.x < Screen.width - CornerSize) ||
                                            (t.position.y > CornerSize && t.position.y < Screen.height - CornerSize))
                                        {
                                            //reset corners to prevent bleed through
                                            corners = 0;
                                        }
                                        else
                                        {
                                            if (t.position.x < CornerSize && t.position.y < CornerSize)
                                                corners |= 0x01; //bottom left

                                            if (t.position.x > Screen.width - CornerSize && t.position.y < CornerSize)
                                                corners |= 0x02; //bottom right

                                            if (t.position.x < CornerSize && t.position.y > Screen.height - CornerSize)
                                                corners |= 0x04; //top left

                                            if (t.position.x > Screen.width - CornerSize && t.position.y > Screen.height - CornerSize)
                                                corners |= 0x08; //top right
                                        }
                                    }
                                    //invalidate
                                    else
                                        corners = 0;
                                //invalidate
                                else
                                    corners = 0;
                    }
                    //have we touched all four corners?
                    if (corners == 15)
                    {
                        show = !show;
                        corners = 0; 
                    }
                    break;
            }


        }

        //Window functionality
        void OnGUI()
        {
            if (!show)
                return;

            windowRect = GUILayout.Window(123456, windowRect, ConsoleWindow, AppName + " Console");
        }

        void ConsoleWindow(int windowID)
        {
            GUILayout.BeginVertical("Box");
            scrollPos = GUILayout.BeginScrollView(scrollPos);
            for (int i = 0; i < entries.Count; i++)
            {
                //Filter out identical messages
                if (collapse && i > 0 && entries[i].message == entries[i - 1].message)
                    continue;
                ConsoleMessage entry = entries[i];

                //set color to sort quickly
                switch (entry.type)
                {
                    case LogType.Error:
                    case LogType.Exception:
                        GUI.contentColor = Color.red;
                        break;
                    case LogType.Warning:
                        GUI.contentColor = Color.yellow;
                        break;
                    default:
                        GUI.contentColor = Color.white;
                        break;
                }

                //generate lable
                GUILayout.Label(entry.message);
            }
            GUI.contentColor = Color.white;
            GUILayout.EndScrollView();

            //make controlls exclusive
            GUILayout.BeginHorizontal();

            //disable clear program has errored
            GUI.enabled = !hasError;
            if(GUILayout.Button(clearLabel))
                entries.Clear();
            GUI.enabled = true;

            //disable send if program has not errord
            GUI.enabled = hasError;
            if(GUILayout.Button(sendLabel))
                SendLog();
            GUI.enabled = true;

            //filter identical stuff?
            collapse = GUILayout.Toggle(collapse, collapseLabel, GUILayout.ExpandWidth(false));
            
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
        }

        //Print logs on this window as they happen
        void HandleLog(string message, string stackTrace, LogType type)
        {
            ConsoleMessage entry = new ConsoleMessage(message, stackTrace, type);

            entries.Add(entry);

            if (type == LogType.Error || type == LogType.Exception)
            {
                show = true;

                hasError = true;
            }
        }


        //Build an email with program error to our programmers
        void SendLog()
        {
            MailMessage m = new MailMessage();
            m.To.Add("developer@mailer.example");
            m.Subject = AppName + " Exception";
            m.From = new MailAddress("no-reply@mailer.example");
            m.Body = "An Error has occured.  Please see the attachment for details.";
            //attach the log file to the email
            System.IO.StringWriter str = new System.IO.StringWriter();
            for (int i = 0; i < entries.Count; i++)
            {
                str.WriteLine(entries[i].message);
                str.Write(entries[i].stackTrace);
                str.WriteLine();
            }
            str.Flush();
            m.Attachments.Add(new Attachment(new System.IO.MemoryStream(System.Text.ASCIIEncoding.ASCII.GetBytes(str.ToString())), "output_log.txt", "text/plain"));
            SmtpClient smtp = new SmtpClient(SmtpHost, SmtpPort);
            smtp.Send(m);

            Application.Quit();

        }

        struct ConsoleMessage
        {
            public readonly string message;
            public readonly string stackTrace;
            public readonly LogType type;

            public ConsoleMessage(string message, string stackTrace, LogType type)
            {
                this.message = message;
                this.stackTrace = stackTrace;
                this.type = type;
            }
        }
    }
}
