/*
 * Copies a buyer's taxpayer code, name, address and telephone, and bank and account into the input
 * boxes of another program's invoice window. It walks that window tree and sends WM_SETTEXT to
 * each box. SetSkpValue handles a window of class TCustomBaseForm and falls back to the public
 * SetJspValue when none exists. SetJspValue looks for one of two captions and hands the window it
 * finds to the private overload, which walks a WinForms layout. An empty return means success;
 * other text names the failed step, and boxes already filled keep their new text.
 */
using VelroDex;
using ObriRel;
using System;
using System.Text;

namespace Jalsaria.Helper
{
    public class KpHelper
    {
        /// <summary>
        /// The path is three nested TRzPanel children, three next siblings, one of three form
        /// classes, then TPanel, one sibling and TGroupBox. The first TRzButtonEdit inside that
        /// group box is the taxpayer code box, and the boxes after it are reached by sibling steps.
        /// </summary>
        public static string SetSkpValue(InvoiceInfo info)
        {
            string flag = "";
            // Only the first top-level window of this class is used; when there is none, the whole
            // path is skipped and the other layout is tried at the end of the method.
            IntPtr hMainWnd = NativeMethods.FindWindow("TCustomBaseForm", null);
            if (hMainWnd != IntPtr.Zero)
            {
                // FindWindowEx with a zero child-after handle returns the first direct child of
                // that class, so each of these three lookups goes one level deeper.
                IntPtr hRetWnd = NativeMethods.FindWindowEx(hMainWnd, IntPtr.Zero, "TRzPanel", null);
                if (IntPtr.Zero == hRetWnd)
                {
                    flag = "SetSkpValue Control-1 Not Found!";
                    return flag;
                }
                hMainWnd = hRetWnd;
                hRetWnd = NativeMethods.FindWindowEx(hMainWnd, IntPtr.Zero, "TRzPanel", null);
                if (IntPtr.Zero == hRetWnd)
                {
                    flag = "SetSkpValue Control-2 Not Found!";
                    return flag;
                }
                hMainWnd = hRetWnd;
                hRetWnd = NativeMethods.FindWindowEx(hMainWnd, IntPtr.Zero, "TRzPanel", null);
                if (IntPtr.Zero == hRetWnd)
                {
                    flag = "SetSkpValue Control-3 Not Found!";
                    return flag;
                }
                hMainWnd = hRetWnd;
                // GW_HWNDNEXT moves to the next window at the same level in z-order, so these
                // three steps reach the third sibling after the innermost panel, not a child of
                // it.
                hRetWnd = NativeMethods.GetWindow(hMainWnd,
                  NativeMethods.GetWindow_Cmd.GW_HWNDNEXT);
                if (IntPtr.Zero == hRetWnd)
                {
                    flag = "SetSkpValue Control-4 Not Found!";
                    return flag;
                }
                hMainWnd = hRetWnd;
                hRetWnd = NativeMethods.GetWindow(hMainWnd,
                NativeMethods.GetWindow_Cmd.GW_HWNDNEXT);
                if (IntPtr.Zero == hRetWnd)
                {
                    flag = "SetSkpValue Control-5 Not Found!";
                    return flag;
                }
                hMainWnd = hRetWnd;
                hRetWnd = NativeMethods.GetWindow(hMainWnd,
                NativeMethods.GetWindow_Cmd.GW_HWNDNEXT);
                if (IntPtr.Zero == hRetWnd)
                {
                    flag = "SetSkpValue Control-6 Not Found!";
                    return flag;
                }
                //普通发票
                bool isPtfp = true;
                // The form classes are tried in order; isPtfp stays true when either of the first
                // two is found and becomes false only for the third, which later ends the fill
                // after the name box.
                hMainWnd = hRetWnd;
                hRetWnd = NativeMethods.FindWindowEx(hMainWnd, IntPtr.Zero, "TfrmFpkj_Zzsfp", null);
                if (IntPtr.Zero == hRetWnd)
                {
                    //电子发票
                    hRetWnd = NativeMethods.FindWindowEx(hMainWnd, IntPtr.Zero, "TfrmFpkj_dzfp_sd", null);
                    if (IntPtr.Zero == hRetWnd)
                    {
                        hRetWnd = NativeMethods.FindWindowEx(hMainWnd, IntPtr.Zero, "TfrmFpkj_JS", null);
                        if (IntPtr.Zero == hRetWnd)
                        {
                            flag = "SetSkpValue Control-7 Not Found!";
                            return flag;
                        }
                        isPtfp = false;
                    }
                }
                hMainWnd = hRetWnd;

                hRetWnd = NativeMethods.FindWindowEx(hMainWnd, IntPtr.Zero, "TPanel", null);
                if (IntPtr.Zero == hRetWnd)
                {
                    flag = "SetSkpValue Control-8 Not Found!";
                    return flag;
                }
                hMainWnd = hRetWnd;
                hRetWnd = NativeMethods.GetWindow(hMainWnd,
                NativeMethods.GetWindow_Cmd.GW_HWNDNEXT);
                if (IntPtr.Zero == hRetWnd)
                {
                    flag = "SetSkpValue Control-9 Not Found!";
                    return flag;
                }
                hMainWnd = hRetWnd;
                hRetWnd = NativeMethods.FindWindowEx(hMainWnd, IntPtr.Zero, "TGroupBox", null);
                if (IntPtr.Zero == hRetWnd)
                {
                    flag = "SetSkpValue Control-10 Not Found!";
                    return flag;
                }
                hMainWnd = hRetWnd;
                //纳税人识别号
                hRetWnd = NativeMethods.FindWindowEx(hMainWnd, IntPtr.Zero, "TRzButtonEdit", null);
                if (IntPtr.Zero == hRetWnd)
                {
                    flag = "SetSkpValue Control-TaxpayerCode Not Found!";
                    return flag;
                }
                // WM_SETTEXT replaces the box's whole text; SendMessageA is declared Ansi, so the
                // string is converted with the system code page before the box receives it.
                NativeMethods.SendMessageA(hRetWnd, NativeMethods.WM_SETTEXT, IntPtr.Zero, info.TaxpayerCode);
                hMainWnd = hRetWnd;
                //纳税人名称
                hRetWnd = NativeMethods.GetWindow(hMainWnd,
                NativeMethods.GetWindow_Cmd.GW_HWNDNEXT);
                if (IntPtr.Zero == hRetWnd)
                {
                    flag = "SetSkpValue Control-TaxpayerName Not Found!";
                    return flag;
                }
                // The name box is taken as the sibling right after the taxpayer code box, and
                // hMainWnd moves to it so the next sibling step starts from there.
                NativeMethods.SendMessageA(hRetWnd, NativeMethods.WM_SETTEXT, IntPtr.Zero, info.TaxpayerName);
                hMainWnd = hRetWnd;
                // For the third form class the method reports success here, with address,
                // telephone, bank and account left untouched.
                if (!isPtfp)
                {
                    return flag;
                }
                // This sibling of the name box is a container; its first Edit child receives the
                // address and telephone.
                hRetWnd = NativeMethods.GetWindow(hMainWnd,
                 NativeMethods.GetWindow_Cmd.GW_HWNDNEXT);
                if (IntPtr.Zero == hRetWnd)
                {
                    flag = "SetSkpValue Control-11 Not Found!";
                    return flag;
                }
                hMainWnd = hRetWnd;

                hRetWnd = NativeMethods.FindWindowEx(hMainWnd, IntPtr.Zero, "Edit", null);
                if (IntPtr.Zero == hRetWnd)
                {
                    flag = "SetSkpValue Control-Address Telephone Not Found!";
                    return flag;
                }
                // Both values go into one box joined by a single space, so "Road 1" and "5551234"
                // become "Road 1 5551234"; a null part concatenates as an empty string.
                NativeMethods.SendMessageA(hRetWnd, NativeMethods.WM_SETTEXT, IntPtr.Zero, info.Address + " " + info.Telephone);

                // hMainWnd still holds the container found above, not the Edit inside it, so this
                // step moves to the container's next sibling, whose first Edit child takes the
                // bank and account.
                hRetWnd = NativeMethods.GetWindow(hMainWnd,
                 NativeMethods.GetWindow_Cmd.GW_HWNDNEXT);
                if (IntPtr.Zero == hRetWnd)
                {
                    flag = "SetSkpValue Control-12 Not Found!";
                    return flag;
                }
                hMainWnd = hRetWnd;


                hRetWnd = NativeMethods.FindWindowEx(hMainWnd, IntPtr.Zero, "Edit", null);
                if (IntPtr.Zero == hRetWnd)
                {
                    flag = "SetSkpValue Control-Bank BankAccount Not Found!";
                    return flag;
                }
                hMainWnd = hRetWnd;
                NativeMethods.SendMessageA(hMainWnd, NativeMethods.WM_SETTEXT, IntPtr.Zero, info.Bank + " " + info.BankAccount);

                // Reaching this line means every lookup succeeded and flag is still empty.
                return flag;
            }
            // Runs only when no TCustomBaseForm window exists, and its result, including its
            // not-found message, is returned unchanged.
            return SetJspValue(info);
        }

        /// <summary>
        /// The first caption is tried before the second, so when both windows are open only the
        /// first is filled.
        /// </summary>
        public static string SetJspValue(InvoiceInfo info)
        {
            string flag = "";
            IntPtr hMainWnd = NativeMethods.FindWindow(null, "开具增值税普通发票");
            if (hMainWnd != IntPtr.Zero)
            {
                flag = SetJspValue(hMainWnd, info);
            }
            else
            {
                hMainWnd = NativeMethods.FindWindow(null, "开具增值税专用发票");
                if (hMainWnd != IntPtr.Zero)
                {
                    flag = SetJspValue(hMainWnd, info);
                }
                else
                {
                    // This message is the only non-empty result that does not name a step.
                    flag = "没有找到开票软件";
                }
            }
            return flag;
        }

        /// <summary>
        /// Class names of the controls here share the suffix of the main window's class, and the
        /// boxes are found by stepping through a fixed number of siblings.
        /// </summary>
        private static string SetJspValue(IntPtr hMainWnd,InvoiceInfo info)
        {
            string flag = "";
            try
            {
                IntPtr hRetWnd;
                StringBuilder className = new StringBuilder(256);
                // GetClassName copies at most Capacity characters, 256 here, including the
                // terminator.
                NativeMethods.GetClassName(hMainWnd, className, className.Capacity);

                // Example: a main class of "WindowsForms10.Window.8.app.0.1a2b" leaves ".0.1a2b",
                // so edit boxes are searched as "WindowsForms10.EDIT.app.0.1a2b". If no class name
                // is read, the suffix is empty and the bare prefixes are searched.
                string classSuffix = string.IsNullOrEmpty(className.ToString()) ? "" : className.ToString().Replace("WindowsForms10.Window.8.app", "");
                // The class argument is null, so this child is matched by its window text alone.
                hRetWnd = NativeMethods.FindWindowEx(hMainWnd, IntPtr.Zero, null, "FPtiankai_new");
                if (IntPtr.Zero == hRetWnd)
                {
                    flag = "SetJspValue Control-1 Not Found!";
                    return flag;
                }
                hMainWnd = hRetWnd;

                // Either two nested levels or none are descended: a miss on the first lookup
                // breaks out and keeps the FPtiankai_new window, while a miss on the second
                // returns "SetJspValue Control-2-1 Not Found!".
                for (int i = 0; i < 2; i++)
                {
                    hRetWnd = NativeMethods.FindWindowEx(hMainWnd, IntPtr.Zero, "WindowsForms10.Window.8.app" + classSuffix, null);
                    if (IntPtr.Zero == hRetWnd)
                    {
                        if (i == 0)
                        {
                            break;
                        }
                        else
                        {
                            flag = "SetJspValue Control-2-" + i + " Not Found!";
                            return flag;
                        }
                    }
                    hMainWnd = hRetWnd;
                }
                // GW_CHILD returns the first child in z-order of the window reached so far.
                hRetWnd = NativeMethods.GetWindow(hMainWnd,
                  NativeMethods.GetWindow_Cmd.GW_CHILD);
                if (IntPtr.Zero == hRetWnd)
                {
                    flag = "SetJspValue Control-3 Not Found!";
                    return flag;
                }
                hMainWnd = hRetWnd;
                // Nineteen next-sibling steps from that first child land on the twentieth child,
                // the container of the bank and account box; the failing step index j goes into
                // the error text.
                for (int j = 0; j < 19; j++)
                {
                    hRetWnd = NativeMethods.GetWindow(hMainWnd,
                    NativeMethods.GetWindow_Cmd.GW_HWNDNEXT);
                    if (IntPtr.Zero == hRetWnd)
                    {
                        flag = "SetJspValue Control-4-" + j + " Not Found!";
                        return flag;
                    }
                    hMainWnd = hRetWnd;
                }


                //开户行及账号
                hRetWnd = NativeMethods.FindWindowEx(hMainWnd, IntPtr.Zero, "WindowsForms10.EDIT.app" + classSuffix, null);
                if (IntPtr.Zero == hRetWnd)
                {
                    flag = "SetJspValue Control-Bank BankAccount Not Found!";
                    return flag;
                }
                NativeMethods.SendMessageA(hRetWnd, NativeMethods.WM_SETTEXT, IntPtr.Zero, info.Bank + " " + info.BankAccount);

                // Each further field sits in the next sibling container. hMainWnd moves one
                // sibling per field, and hRetWnd is reused for the EDIT box inside it. The fields
                // come in this order: bank and account, taxpayer code, address and telephone, then
                // taxpayer name.
                hRetWnd = NativeMethods.GetWindow(hMainWnd,
                NativeMethods.GetWindow_Cmd.GW_HWNDNEXT);
                if (IntPtr.Zero == hRetWnd)
                {
                    flag = "SetJspValue Control-5 Not Found!";
                    return flag;
                }
                hMainWnd = hRetWnd;
                hRetWnd = NativeMethods.FindWindowEx(hMainWnd, IntPtr.Zero, "WindowsForms10.EDIT.app" + classSuffix, null);
                if (IntPtr.Zero == hRetWnd)
                {
                    flag = "SetJspValue Control-TaxpayerCode Not Found!";
                    return flag;
                }
                NativeMethods.SendMessageA(hRetWnd, NativeMethods.WM_SETTEXT, IntPtr.Zero, info.TaxpayerCode);


                hRetWnd = NativeMethods.GetWindow(hMainWnd,
                NativeMethods.GetWindow_Cmd.GW_HWNDNEXT);
                if (IntPtr.Zero == hRetWnd)
                {
                    flag = "SetJspValue Control-6 Not Found!";
                    return flag;
                }
                hMainWnd = hRetWnd;

                //地址、电话
                hRetWnd = NativeMethods.FindWindowEx(hMainWnd, IntPtr.Zero, "WindowsForms10.EDIT.app" + classSuffix, null);
                if (IntPtr.Zero == hRetWnd)
                {
                    flag = "SetJspValue Control-Address Telephone Not Found!";
                    return flag;
                }
                NativeMethods.SendMessageA(hRetWnd, NativeMethods.WM_SETTEXT, IntPtr.Zero, info.Address + " " + info.Telephone);

                hRetWnd = NativeMethods.GetWindow(hMainWnd,
                NativeMethods.GetWindow_Cmd.GW_HWNDNEXT);
                if (IntPtr.Zero == hRetWnd)
                {
                    flag = "SetJspValue Control-7 Not Found!";
                    return flag;
                }
                hMainWnd = hRetWnd;
                hRetWnd = NativeMethods.FindWindowEx(hMainWnd, IntPtr.Zero, "WindowsForms10.EDIT.app" + classSuffix, null);
                if (IntPtr.Zero == hRetWnd)
                {
                    flag = "SetJspValue Control-TaxpayerName Not Found!";
                    return flag;
                }
                NativeMethods.SendMessageA(hRetWnd, NativeMethods.WM_SETTEXT, IntPtr.Zero, info.TaxpayerName);

            }
            catch(Exception ex)
            {
                // Exceptions from the window calls are logged with their details and not rethrown;
                // flag is returned as it stood.
                LogHelper.ErrorLog("SetJspValue Error:", ex);
            }


            return flag;
        }
    }
}
