/*
 * Runs Calculator.DoNum on the calc string for many decimal inputs on one background thread.
 * AddPoint queues inputs and signals an AutoResetEvent. The worker dequeues one input at a time,
 * reads calc, opt and the current result list under _lock, and appends (input, output) as a
 * ResDetail. The caller polls isResult and GetResultAndRemove. Break, or setting calc, swaps in a
 * fresh result list and empties the queue. Dispose stops the thread and joins it.
 */
using UnityEngine;
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

public class ThreadCalc
{
    private Calculator.CalcOption _opt;
    private string _calc;
    private Thread _thread;
    private object _lock;
    private Queue<TastDetail> _tasks;
    private List<ResDetail> _result;
    private AutoResetEvent _waitHandle;
    
    private bool _isAbort;
    private bool _isTask;
    
    public struct ResDetail
    {
        public Vector2 pos;
        public int layer;
        public bool isBig;
        public bool isError;
    }
    
    private struct TastDetail
    {
        public decimal num;
        public int layer;
        public bool isBig;
    }
    
    public ThreadCalc()
    {
        _waitHandle = new AutoResetEvent(false);
        _tasks      = new Queue<TastDetail>();
        _result     = new List<ResDetail>();
        _lock       = new object();
        // The thread is created here but runs only after Start, which marks it as a background
        // thread so it won't keep the process alive.
        _thread     = new Thread(_Do);
    }
    
    public void Start()
    {
        _thread.IsBackground = true;
        _thread.Start();
    }
    
    private void _Do()
    {
        TastDetail task = new TastDetail();
        while (!_isAbort) {
            // Count is checked without the lock and again inside it, because Break can empty the
            // queue in between.
            if (_tasks.Count > 0) {
                lock(_tasks) {
                    if (_tasks.Count > 0) {
                        task    = _tasks.Dequeue();
                        _isTask = true;
                    } else {
                        continue;
                    }
                }
            } else {
                _isTask = false;
                // Sleeps until AddPoint or Dispose calls Set. A Set made while the worker was busy
                // stays latched, so the next wait returns at once and the queue is checked again.
                _waitHandle.WaitOne();
                continue;
            }
            
            List<ResDetail> res;
            string c;
            Calculator.CalcOption opt;
            
            lock(_lock) {
                // Captures the list reference: if Break replaces _result while DoNum runs, this
                // result goes into the old list and never reaches callers.
                res     = _result;
                c       = _calc;
                opt     = _opt;
            }
            
            try {
                if (!string.IsNullOrEmpty(c)) {
                    decimal y     = Calculator.DoNum(c, opt, task.num);
                    var point = new Vector2((float)task.num, (float)y);
                    
                    lock(_lock) {
                        res.Add(new ResDetail() {pos = point, layer=task.layer, isBig=task.isBig});
                    }
                } else {
                    // An empty calc falls to the general catch below, which drops every queued
                    // point.
                    throw new ArgumentException();
                }
            } catch (DivideByZeroException) {
                // Division by zero or overflow still yields a point, at y = +infinity with isError
                // set, so callers get one result for each such input.
                var point = new Vector2((float)task.num, float.PositiveInfinity);
                lock(_lock) {
                    res.Add(new ResDetail() {pos = point, layer=task.layer, isBig=task.isBig, isError=true});
                }
            } catch (OverflowException) {
                var point = new Vector2((float)task.num, float.PositiveInfinity);
                lock(_lock) {
                    res.Add(new ResDetail() {pos = point, layer=task.layer, isBig=task.isBig, isError=true});
                }
            } catch (Exception) {
                // Any other failure abandons the queue: with 10 points queued, a failure on the
                // first discards the other 9 without results.
                lock(_tasks) {
                    _tasks.Clear();
                }
            }
        }
    }

    public void Dispose()
    {
        _isAbort = true;
        _waitHandle.Set();
        // Set wakes a waiting worker so it sees _isAbort and exits. Join blocks until a DoNum call
        // already in progress returns.
        _thread.Join();
        _waitHandle.Close();
    }
    
    /// <summary>
    /// 試行終わり
    /// </summary>
    public void Break()
    {
        lock(_lock) {
            _result = new List<ResDetail>();
        }
        lock(_tasks) {
            _tasks.Clear();
        }
    }
    
    /// <summary>
    /// スレッド作業中
    /// </summary>
    public bool IsTask()
    {
        return _isTask;
    }
    
    /// <summary>
    /// 演算予約
    /// </summary>
    public void AddPoint(decimal point, int layer)
    {
        lock(_tasks) {
            // These first two overloads leave isBig false.
            _tasks.Enqueue(new TastDetail(){num=point, layer = layer});
        }
        _waitHandle.Set();
    }
    
    /// <summary>
    /// 演算予約
    /// </summary>
    public void AddPoint(decimal[] points, int layer)
    {
        lock(_tasks) {
            for (int i = 0; i < points.Length; i++) {
                _tasks.Enqueue(new TastDetail(){num=points[i], layer = layer});
            }
        }
        _waitHandle.Set();
    }
    
    /// <summary>
    /// 演算予約
    /// </summary>
    public void AddPoint(List<decimal> points, int layer, bool isBig)
    {
        lock(_tasks) {
            for (int i = 0; i < points.Count; i++) {
                _tasks.Enqueue(new TastDetail(){num=points[i], layer = layer, isBig=isBig});
            }
        }
        _waitHandle.Set();
    }
    
    public bool isResult()
    {
        lock (_lock) {
            return _result.Count > 0;
        }
    }
    
    public ResDetail[] GetResultAndRemove()
    {
        lock(_lock) {
            // Copying and clearing under one lock means no result the worker adds can fall between
            // the two steps.
            ResDetail[] res = _result.ToArray();
            _result.Clear();
            return res;
        }
    }
    
    public ResDetail[] result {
        get {
            lock(_lock) {
                return _result.ToArray();
            }
        }
    }
    
    public string calc {
        get {
            lock(_lock) {
                return _calc;
            }
        }
        set {
            lock(_lock) {
                _calc= value;
                // Monitor locks are re-entrant, so Break taking _lock again doesn't deadlock.
                // Changing calc discards pending points and results computed for the old string.
                Break();
            }
        }
    }
    
    public Calculator.CalcOption opt {
        get {
            lock(_lock) {
                return _opt;
            }
        }
        set {
            lock(_lock) {
                _opt = value;
            }       
        }
    }
}
